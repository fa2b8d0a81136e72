/*
 * Unit tests for pathfinding, the sprite animator, the music manager and the sound manager, each
 * starting from a fresh engine. EngineTest resets the host and uses reflection to restore the
 * managers' private static fields and master volumes, because that static state would otherwise
 * carry from one test to the next; the assembly attribute disables parallel runs for the same
 * reason. Each test class builds bare GameObjects with the component under test, steps time with
 * Host.Frame and asserts on sprites, volumes, song names and source counts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty engine, and the managers' static state as a new run has it.</summary>
public abstract class EngineTest
{
    protected EngineTest()
    {
        // The static fields live outside the host, so they are reset by hand after it.
        Host.Reset();
        Static(typeof(MusicManager), "currentSource", 0);
        Static(typeof(MusicManager), "inTransition", false);
        Static(typeof(SoundManager), "usedSources", new List<AudioSource>());
        Static(typeof(SoundManager), "unusedSources", new List<AudioSource>());
        // Base constructors run before derived ones, so classes that check scaled volumes set 0.5
        // afterwards in their own constructors.
        MusicManager.MasterVolume = SoundManager.MasterVolume = 1;
    }

    static void Static(System.Type type, string field, object value)
    {
        // Static and NonPublic flags find private static fields; a misspelled name makes GetField
        // return null and this line throw.
        type.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);
    }
}

public class PathfindingTests : EngineTest
{
    static void Tiles(string tag, params (int x, int y)[] tiles)
    {
        // Each tile becomes a GameObject named and tagged with tag at the integer position, placed
        // before SetupTileGrid reads the scene.
        foreach (var (x, y) in tiles) new GameObject(tag) { tag = tag }.transform.position = new Vector3(x, y);
    }

    [Fact]
    public void PathGoesRoundObstaclesToTheDestinationAndIsNullToItselfOrFromAWall()
    {
        var wall = new[] { (5, 3), (5, 4), (5, 5), (5, 6), (5, 7) };
        Tiles("Obstacle", wall);
        Pathfinding.SetupTileGrid();

        // The first argument is the destination and the second the start: the walk begins at (3,
        // 5), and the last step must be (7, 5).
        Vector2[] path = Pathfinding.GetPathTo(new Vector2(7, 5), new Vector2(3, 5));

        Vector2 previous = new Vector2(3, 5);
        foreach (Vector2 step in path)
        {
            Assert.DoesNotContain(((int)step.x, (int)step.y), wall);
            // Each step may move at most one unit, so a diagonal step of about 1.41 would fail.
            Assert.True((step - previous).magnitude <= 1);
            previous = step;
        }
        Assert.Equal(new Vector2(7, 5), path.Last());
        // Null when the start and destination coincide, and also when the start (5, 5) lies inside
        // the wall.
        Assert.Null(Pathfinding.GetPathTo(new Vector2(3, 5), new Vector2(3, 5)));
        Assert.Null(Pathfinding.GetPathTo(new Vector2(7, 5), new Vector2(5, 5)));
    }

    [Fact]
    public void PathPrefersThePavedOfTwoEqualRoutes()
    {
        // Going from (3, 5) around the obstacle at (4, 5) to (5, 5) via y 4 or y 6 costs the same
        // number of steps; only the y 4 route is paved.
        Tiles("Obstacle", (4, 5));
        Tiles("Paved", (3, 4), (4, 4), (5, 4));
        Pathfinding.SetupTileGrid();

        Vector2[] path = Pathfinding.GetPathTo(new Vector2(5, 5), new Vector2(3, 5));

        Assert.Contains(new Vector2(4, 4), path);
        Assert.DoesNotContain(new Vector2(4, 6), path);
    }
}

public class SpriteAnimatorTests : EngineTest
{
    static SpriteAnimator Animator(string name, bool renderer, params string[] animations)
    {
        var body = new GameObject(name);
        if (renderer) body.AddComponent<SpriteRenderer>();
        var animator = body.AddComponent<SpriteAnimator>();
        // Each animation gets three frames 0.25 seconds apart, with sprites named name + animation
        // + index, such as bodyIdle0 to bodyIdle2.
        animator.animations = animations.Select(a => new SpriteAnimation
        {
            Name = a,
            frameDelay = 0.25f,
            Frames = Enumerable.Range(0, 3).Select(i => new Sprite(name + a + i)).ToList()
        }).ToList();
        return animator;
    }

    [Fact]
    public void FramesAdvanceWithTimeCatchUpAndDriveTheFollower()
    {
        SpriteAnimator leader = Animator("body", true, "Idle"), follower = Animator("hat", true, "Idle");
        leader.SynchronizeWith(follower);

        // A single 0.625-second frame crosses several frame delays at once, and the test expects
        // frame 2 on both the leader and the follower.
        Host.Frame(0.125f);
        Assert.Equal("bodyIdle0", leader.gameObject.GetComponent<SpriteRenderer>().sprite.name);
        Host.Frame(0.625f);
        Assert.Equal("bodyIdle2", leader.gameObject.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("hatIdle2", follower.gameObject.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void UnknownNamesFallBackToTheFirstOrKeepTheCurrentAnimation()
    {
        SpriteAnimator animator = Animator("body", true, "Walk", "Run");
        Host.Frame(0.1f);
        // Without StartAnimation, the first animation in the list, Walk, is current.
        Assert.Equal("Walk", animator.GetCurrentAnimation());

        // An unknown name leaves the current animation unchanged.
        animator.StartAnimation("Fly");
        Assert.Equal("Walk", animator.GetCurrentAnimation());
        animator.StartAnimation("Run");
        Assert.Equal("Run", animator.GetCurrentAnimation());
    }

    [Fact]
    public void DisablesItselfWithoutRendererOrAnimations()
    {
        // One animator has no SpriteRenderer and the other an empty animations list; after one
        // frame both must be disabled.
        SpriteAnimator noRenderer = Animator("a", false, "Idle"), noAnimations = Animator("b", true);
        Host.Frame(0.1f);
        Assert.False(noRenderer.enabled);
        Assert.False(noAnimations.enabled);
    }
}

public class MusicManagerTests : EngineTest
{
    readonly MusicManager manager;
    readonly AudioSource[] sources;

    public MusicManagerTests()
    {
        // A master volume of 0.5 halves each entry: A at 0.5 plays at 0.25, and B at 0.8 at 0.4.
        MusicManager.MasterVolume = 0.5f;
        manager = new GameObject("Music").AddComponent<MusicManager>();
        manager.StartSong = "A";
        manager.songEntries = new List<SongEntry>
        {
            new SongEntry { Name = "A", Song = new AudioClip("a", 60), Volume = 0.5f },
            new SongEntry { Name = "B", Song = new AudioClip("b", 60), Volume = 0.8f }
        };
        // One frame lets the manager start; the two AudioSources found afterwards are indexed as
        // sources[0] and sources[1].
        Host.Frame(0.02f);
        sources = Object.FindObjectsOfType<AudioSource>();
    }

    [Fact]
    public void StartPlaysTheStartSongAndASecondManagerRemovesItself()
    {
        Assert.Equal("a", sources[0].clip.name);
        Assert.True(sources[0].isPlaying);
        Assert.Equal(0.25f, sources[0].volume, 3);

        var second = new GameObject("Second").AddComponent<MusicManager>();
        Host.Frame(0.02f);
        // The second manager removes itself, and the source count stays at the first manager's
        // two.
        Assert.True(second == null);
        Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Length);
    }

    [Fact]
    public void PlaySongCrossfadesAndIgnoresUnknownNames()
    {
        // After 25 frames of 0.02 seconds, half of the one-second fade, A is near 0.125 and B near
        // 0.2, half of their 0.25 and 0.4.
        MusicManager.PlaySong("B", 1);
        for (int i = 0; i < 25; i++) Host.Frame(0.02f);
        Assert.InRange(sources[0].volume, 0.1f, 0.15f);
        Assert.InRange(sources[1].volume, 0.18f, 0.22f);
        // Thirty more frames complete the fade: A silent, B at its full 0.4.
        for (int i = 0; i < 30; i++) Host.Frame(0.02f);
        Assert.Equal("B", MusicManager.CurrentSong());
        Assert.Equal(0, sources[0].volume);
        Assert.Equal(0.4f, sources[1].volume, 3);

        // An unknown name changes neither the current song nor its volume.
        MusicManager.PlaySong("C", 0);
        Assert.Equal("B", MusicManager.CurrentSong());
        Assert.Equal(0.4f, sources[1].volume, 3);
    }

    [Fact]
    public void PlaySongWithoutTransitionMakesItCurrentForSetVolume()
    {
        MusicManager.PlaySong("B", 0);
        Assert.Equal("B", MusicManager.CurrentSong());

        var slider = new GameObject("Slider").AddComponent<Slider>();
        slider.value = 0.25f;
        // The slider's 0.25 becomes the master volume, and source 0 now plays at 0.8 × 0.25 = 0.2,
        // so B is playing on the first source.
        manager.SetVolume(slider);
        Assert.Equal(0.2f, sources[0].volume, 3);
        Assert.Equal(0.25f, MusicManager.MasterVolume);
    }
}

public class SoundManagerTests : EngineTest
{
    public SoundManagerTests()
    {
        // A master volume of 0.5 with an entry volume of 0.5 gives 0.25 on the playing source.
        SoundManager.MasterVolume = 0.5f;
        new GameObject("Sound").AddComponent<SoundManager>().soundEntries.Add(new SongEntry { Name = "Beep", Song = new AudioClip("beep", 0.1f), Volume = 0.5f });
        Host.Frame(0.02f);
    }

    [Fact]
    public void PlaySoundPlaysTheEntryAndUnknownNamesNothing()
    {
        // Boop is not an entry, so no source plays.
        SoundManager.PlaySound("Boop");
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying);

        SoundManager.PlaySound("Beep");
        AudioSource playing = Assert.Single(Object.FindObjectsOfType<AudioSource>(), source => source.isPlaying);
        Assert.Equal("beep", playing.clip.name);
        Assert.Equal(0.25f, playing.volume, 3);
    }

    [Fact]
    public void SourcesWhoseClipEndedAreUsedAgain()
    {
        // Five overlapping beeps use five sources; after 0.2 seconds the 0.1-second clips have
        // ended, and the next beep reuses one of them rather than adding a sixth.
        for (int i = 0; i < 5; i++) SoundManager.PlaySound("Beep");
        for (int i = 0; i < 10; i++) Host.Frame(0.02f);
        SoundManager.PlaySound("Beep");
        Assert.Equal(5, Object.FindObjectsOfType<AudioSource>().Length);
    }
}
