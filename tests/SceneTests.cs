/*
 * Drives the loaded game scene through scripted commands and frame steps, and checks Howard's
 * movement, captures, scoring, sightings, police, day and night spawning, path walking and the
 * scene buttons. The constructor registers the town text, loads the scene, zeroes every spawn
 * demand on the world controller and runs one frame, so each test starts with no spawned humans or
 * cops. Tests place actors through their transforms or prefabs, advance time with commands or
 * RunUntil, and assert on displayed text, animation names and component state. Capture is the
 * shared setup for the tests that need Howard carrying a human.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The GameScene as the example builds it from the shipped town, with no spawning unless a test
/// asks for it. Howard starts at (12, 5); a block of walls fills x 10..15, y 7..10; the ship is at (21, 8).
/// </summary>
public class SceneTests : EngineTest
{
    /// <summary>
    /// The first WorldController found in the loaded scene; tests change its demands, time of day
    /// and search state directly.
    /// </summary>
    readonly WorldController world;
    readonly HowardControlScript howard;

    public SceneTests()
    {
        // The town text is read from beside the test assembly and registered before the scene is
        // loaded by name.
        Scenes.Register(File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "town.txt")));
        SceneManager.LoadScene("GameScene");
        world = Object.FindObjectsOfType<WorldController>()[0];
        // All four demands are zeroed so nothing spawns; tests that need spawning set them again
        // themselves.
        world.humanDemand = world.copDayDemand = world.copNightDemand = world.copHuntDemand = 0;
        howard = Object.FindObjectsOfType<HowardControlScript>()[0];
        Program.Run(Program.FrameTime);
    }

    /// <summary>
    /// Instantiates the human prefab at (x, y) and sets its moveSpeed, which defaults to 0 so the
    /// human stays in place as a target or a watcher.
    /// </summary>
    HumanControlScript Human(float x, float y, float speed = 0)
    {
        var human = Object.Instantiate(world.humanPrefab, new Vector3(x, y), Quaternion.identity).GetComponent<HumanControlScript>();
        human.moveSpeed = speed;
        return human;
    }

    /// <summary>Runs frames until done, for at most that much game time.</summary>
    static bool RunUntil(System.Func<bool> done, float seconds)
    {
        // Checks done before each frame and stops as soon as it holds; t grows by one frame time
        // per step, so the loop runs at most about seconds / FrameTime frames.
        for (float t = 0; t < seconds && !done(); t += Program.FrameTime) Program.Run(Program.FrameTime);
        // The last call reports whether the condition held after the final frame, so a timeout
        // returns false.
        return done();
    }

    /// <summary>Howard, at (x, y), captures a human standing 1.5 to his left.</summary>
    HumanControlScript Capture(float x = 12, float y = 5)
    {
        howard.transform.position = new Vector3(x, y);
        // With the default (12, 5) the human stands at (10.5, 5), the same point the click below
        // targets.
        HumanControlScript human = Human(x - 1.5f, y);
        // Invariant formatting keeps a dot as the decimal point whatever the culture, so the
        // command carries 10.5 rather than 10,5.
        Program.Command(System.FormattableString.Invariant($"click {x - 1.5f} {y}"));
        // The test fails unless, within one second, Howard both carries this very human and is
        // suspicious.
        Assert.True(RunUntil(() => howard.carriedHuman == human && howard.isSuspicious, 1));
        return human;
    }

    [Fact]
    public void HowardWalksWithTheAxesAndKeepsFacingWhenHeStops()
    {
        // Starting from x 12, the test expects x 10 to one decimal place once the command has run.
        Program.Command("move -1 0 1");
        Assert.Equal(10, howard.transform.position.x, 1);
        Assert.Equal("Left", Program.Animation(howard.gameObject));
        // A short wait after the move lets the idle animation take over while the left facing is
        // kept, and the hat follows as ShadesLeftIdle.
        Program.Command("wait 0.02");
        Assert.Equal("LeftIdle", Program.Animation(howard.gameObject));
        Assert.Equal("ShadesLeftIdle", Program.Animation(howard.Hat));
    }

    [Fact]
    public void ClickCapturesAHumanInReachAndAnOrbDiesOnAWall()
    {
        // From (12, 6) the click at (12, 9) aims into the wall block at y 7..10, so the orb must
        // be gone within 0.2 seconds.
        howard.transform.position = new Vector3(12, 6);
        Program.Command("click 12 9");
        Program.Command("wait 0.2");
        Assert.Empty(Object.FindObjectsOfType<ControlOrb>());

        HumanControlScript human = Capture();
        // The captured human's paralysis time must equal Howard's paralysisDuration to one decimal
        // place.
        Assert.Equal(howard.paralysisDuration, human.paralysisTime, 1);
    }

    [Fact]
    public void CarriedHumanFollowsAndScoresAtTheShip()
    {
        // Capturing at (18, 8) leaves Howard three units left of the ship at (21, 8), so moving
        // right for two seconds reaches it.
        HumanControlScript human = Capture(18, 8);
        Program.Command("move 1 0 2");
        Assert.Equal("1", world.scoreDisplay.text);
        // A destroyed Unity object compares equal to null through its overloaded operator, so ==
        // is used rather than Assert.Null.
        Assert.True(human == null);
        Program.Command("wait 0.02");
        Assert.False(howard.isSuspicious);
    }

    [Fact]
    public void FDropsTheCarriedHuman()
    {
        HumanControlScript human = Capture();
        Program.Command("key F");
        Assert.True(howard.carriedHuman == null && human != null);
    }

    [Fact]
    public void ENearTheShipChangesTheHatAndTurnsHuntedIntoSpotted()
    {
        // At the default (12, 5) Howard is away from the ship: E still swaps the hat to
        // ShadesIdle, but Hunted stays Hunted.
        world.playerSearchState = WorldController.SearchState.Hunted;
        Program.Command("key E");
        Assert.Equal("ShadesIdle", Program.Animation(howard.Hat));
        Assert.Equal(WorldController.SearchState.Hunted, world.playerSearchState);

        // At (19, 8), two units from the ship, E swaps the hat to RossIdle and lowers Hunted to
        // Spotted.
        howard.transform.position = new Vector3(19, 8);
        Program.Command("key E");
        Assert.Equal("RossIdle", Program.Animation(howard.Hat));
        Assert.Equal(WorldController.SearchState.Spotted, world.playerSearchState);
    }

    [Fact]
    public void HumansReportHowardCarryingUnlessAWallHidesHim()
    {
        Capture();
        // The watcher at (12, 12) is above Howard with the wall block between them, so the status
        // stays Safe.
        HumanControlScript watcher = Human(12, 12);
        Program.Command("wait 0.2");
        Assert.Equal("Safe", world.statusDisplay.text);

        // From (5, 5), on Howard's own row, nothing blocks the view, so he is reported and the
        // sighting is recorded at (12, 5).
        watcher.transform.position = new Vector3(5, 5);
        Program.Command("wait 0.1");
        Assert.Equal("Spotted", world.statusDisplay.text);
        Assert.Equal(new Vector2(12, 5), world.lastSighting);

        // With the watcher hidden again, the test expects Spotted to last past 9.8 seconds and to
        // have ended by 10.2.
        watcher.transform.position = new Vector3(12, 12);
        Program.Command("wait 9.8");
        Assert.Equal("Spotted", world.statusDisplay.text);
        Program.Command("wait 0.4");
        Assert.Equal("Safe", world.statusDisplay.text);
    }

    [Fact]
    public void ACopThatSeesHimHuntsAndCatchesHim()
    {
        Capture();
        // Day demand is set to 1 to match the single cop placed by hand at (5, 5), on Howard's
        // row.
        world.copDayDemand = 1;
        Object.Instantiate(world.policePrefab, new Vector3(5, 5), Quaternion.identity);
        Assert.True(RunUntil(() => world.playerSearchState == WorldController.SearchState.Hunted, 1));
        Assert.True(RunUntil(() => world.gameOverScreen.activeSelf, 10));
        // Being caught shows the game over screen and leaves Howard's moveSpeed at 0.
        Assert.Equal(0, howard.moveSpeed);
    }

    [Fact]
    public void WorldSpawnsToDemandShowsTheClockAndTurnsToNight()
    {
        world.humanDemand = 2;
        world.copDayDemand = 1;
        world.copNightDemand = 2;
        world.copHuntDemand = 3;
        // The test expects timeOfDay 0.25 to show as 12:00 and the demands of 2 humans and 1 cop
        // to be met after 0.1 seconds.
        world.timeOfDay = 0.25f;
        Program.Command("wait 0.1");
        Assert.Equal("12:00", world.clockDisplay.text);
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Human").Length);
        Assert.Single(GameObject.FindGameObjectsWithTag("Police"));

        // Starting at 0.499, six seconds later the overlay alpha must be 124/255, the Night song
        // must play and the police count must match the night demand of 2.
        world.timeOfDay = 0.499f;
        Program.Command("wait 6");
        Assert.Equal(124 / 255f, world.dayNightSR.color.a, 3);
        Assert.Equal("Night", MusicManager.CurrentSong());
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Police").Length);

        // Hunted raises the police count to the hunt demand of 3.
        world.playerSearchState = WorldController.SearchState.Hunted;
        Program.Command("wait 0.1");
        Assert.Equal(3, GameObject.FindGameObjectsWithTag("Police").Length);
    }

    [Fact]
    public void HumansHeadForALocationByDayAndAHomeByNight()
    {
        HumanControlScript human = Human(12, 12, 2);
        human.repathDelay = 1000;
        // near is true when the human is within 1.5 of any of the first four children of the named
        // object; indices past childCount are skipped.
        System.Func<string, bool> near = places => Enumerable.Range(0, 4).Any(i =>
        {
            Transform all = GameObject.Find(places).transform;
            return i < all.childCount && (all.GetChild(i).position - human.transform.position).magnitude < 1.5f;
        });
        Assert.True(RunUntil(() => near("Locations"), 60));
        // Moving the clock to 0.6 is expected to send the human toward a home instead of a
        // location.
        world.timeOfDay = 0.6f;
        Assert.True(RunUntil(() => near("Homes"), 60));
    }

    [Fact]
    public void HumansAndCopsWalkANewPathFromItsStartWhenItArrives()
    {
        Transform locations = GameObject.Find("Locations").transform;
        // Every location is moved to (30, 14), so both walkers start at x 5 and head right along y
        // 14.
        for (int i = 0; i < locations.childCount; i++) locations.GetChild(i).position = new Vector3(30, 14);
        HumanControlScript human = Human(5, 14, 2);
        world.copDayDemand = 1;
        var cop = Object.Instantiate(world.policePrefab, new Vector3(5, 14), Quaternion.identity).GetComponent<PoliceControlScript>();
        var walkers = new MonoBehaviour[] { human, cop };
        // Both walkers must pass x 8 within five seconds, so each is well along its first path.
        Assert.True(RunUntil(() => walkers.All(walker => walker.transform.position.x > 8), 5));

        // A new path, one step back, arrives while the walker is well along its last one.
        foreach (MonoBehaviour walker in walkers)
        {
            Vector2 tile = WorldController.GetTilePosition(walker.transform.position);
            // StartPathThread is private, so reflection calls it with a start one tile left of the
            // walker's tile, the current tile as the target, false and 200.
            walker.GetType().GetMethod("StartPathThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(walker, new object[] { tile - new Vector2(1, 0), tile, false, 200 });
        }
        Host.Frame(Program.FrameTime);
        // After one frame, a negative x velocity shows each walker heading back to the new path's
        // start instead of carrying on to the right.
        Assert.All(walkers, walker => Assert.True(walker.gameObject.GetComponent<Rigidbody2D>().velocity.x < 0));
    }

    [Fact]
    public void ButtonsLoadTheScenesWithTheirMusicAndExitQuits()
    {
        Program.Command("start");
        // The 2.1-second wait covers the change of scene before the scene name and song are
        // checked.
        Program.Command("wait 2.1");
        Assert.Equal("GameScene", Host.Scene);
        Assert.Equal("Day", MusicManager.CurrentSong());

        Program.Command("menu");
        Program.Command("wait 2.1");
        Assert.Equal("Menu", Host.Scene);
        Assert.Equal("Title", MusicManager.CurrentSong());

        Program.Command("exit");
        // Exit only sets a quit request on the host, which the test reads back.
        Assert.True(Host.QuitRequested);
    }
}
