// Builds in code what the engine would load from the game's scenes and prefabs: the Menu and the
// GameScene, the town from a text map, with blank placeholder sprites and clips.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds scenes in code: in GameScene the human, police and orb objects are prefabs kept out of
/// play and handed to the world and Howard, while the town tiles and Howard are live.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Every body and hat gets these eight names; a hat puts its own name in front, as in
    /// "ShadesLeft".
    /// </summary>
    static readonly string[] BodyAnimations = { "Idle", "Left", "Right", "Back", "Forward", "LeftIdle", "BackIdle", "ForwardIdle" };

    /// <summary>Registers "Menu" and "GameScene"; the town is one character a tile, the bottom line's first at (1,1).</summary>
    public static void Register(string[] map)
    {
        Host.Scenes["Menu"] = Menu;
        // The closure keeps the map, so every load of GameScene rebuilds the town from the same
        // lines.
        Host.Scenes["GameScene"] = () => GameScene(map);
    }

    static void Menu()
    {
        // Host starts components in the order they were added, so the managers' Start runs before
        // the LevelManager's.
        Managers();
        new GameObject("LevelManager").AddComponent<LevelManager>();
        // The name Volume is what Program's volume command looks up; only the Menu has this
        // slider.
        new GameObject("Volume").AddComponent<Slider>();
    }

    static void Managers()
    {
        var music = new GameObject("MusicManager").AddComponent<MusicManager>();
        music.StartSong = "Title";
        music.songEntries = new List<SongEntry> { Song("Title", 0.8f), Song("Day", 0.6f), Song("Night", 0.5f) };
        new GameObject("SoundManager").AddComponent<SoundManager>();
    }

    static SongEntry Song(string name, float volume)
    {
        return new SongEntry { Name = name, Song = new AudioClip(name, 120), Volume = volume };
    }

    static void GameScene(string[] map)
    {
        var world = new GameObject("WorldController").AddComponent<WorldController>();
        world.clockDisplay = new GameObject("Clock").AddComponent<Text>();
        world.scoreDisplay = new GameObject("Score").AddComponent<Text>();
        world.statusDisplay = new GameObject("Status").AddComponent<Text>();
        world.dayNightSR = new GameObject("DayNight").AddComponent<SpriteRenderer>();
        world.dayNightSR.color = new Color(0, 0, 0, 0);
        world.gameOverScreen = new GameObject("GameOver");
        world.gameOverScreen.AddComponent<Text>().text = "Game Over";
        world.gameOverScreen.SetActive(false);
        new GameObject("LevelManager").AddComponent<LevelManager>();
        Managers();

        // Humans and police go on layer 2, which Raycast passes over.
        GameObject human = Body(Host.Prefab("Human"), "Human", 2);
        var humanParticles = human.AddComponent<ParticleSystem>();
        GameObject humanHat = Hat(human, "1", "2", "3", "4", "5", "6");
        var humanScript = human.AddComponent<HumanControlScript>();
        // Hat and particles point inside the prefab; Instantiate repoints such fields at the
        // clone's own copies.
        humanScript.Hat = humanHat;
        humanScript.controlParticles = humanParticles;
        world.humanPrefab = human;
        world.policePrefab = Body(Host.Prefab("Police"), "Police", 2);
        world.policePrefab.AddComponent<PoliceControlScript>();

        GameObject orb = Host.Prefab("ControlOrb");
        orb.AddComponent<Rigidbody2D>();
        var orbCollider = orb.AddComponent<Collider2D>();
        // A small trigger with a body: it moves by its velocity, walls do not stop it, and its
        // overlaps reach OnTriggerEnter2D.
        orbCollider.size = new Vector2(0.2f, 0.2f);
        orbCollider.isTrigger = true;
        orb.AddComponent<ControlOrb>();

        var homes = new GameObject("Homes").transform;
        var locations = new GameObject("Locations").transform;
        var spawns = new List<Transform>();
        // Stays null when the map has no U; a later U replaces an earlier one.
        Transform ship = null;
        // Howard's start: the last A in the map, or (0, 0) when there is none.
        Vector3 start = new Vector3(0, 0);
        for (int row = 0; row < map.Length; row++)
            for (int column = 0; column < map[row].Length; column++)
            {
                // Rows run top to bottom, so y counts up from the last line: in a three-line map,
                // row 0 column 4 lands at (5, 3).
                var at = new Vector3(column + 1, map.Length - row);
                char tile = map[row][column];
                // Only walls get a collider; having no Rigidbody2D, it is what Physics2D.Step
                // stops solid bodies at. Characters other than # = H L S U A make nothing.
                if (tile == '#')
                    Tile("Wall", "Obstacle", at, null).AddComponent<Collider2D>();
                else if (tile == '=')
                    Tile("Walkway", "Paved", at, null);
                else if (tile == 'H')
                    Tile("Home", "Paved", at, homes);
                else if (tile == 'L')
                    Tile("Location", "Paved", at, locations);
                else if (tile == 'S')
                    spawns.Add(Tile("SpawnPoint", "Untagged", at, null).transform);
                else if (tile == 'U')
                    ship = Tile("HowardShip", "Untagged", at, null).transform;
                else if (tile == 'A')
                    start = at;
            }
        world.SpawnLocations = spawns.ToArray();

        GameObject howard = Body(new GameObject("Howard"), "Howard", 0);
        // Body set the tag to Howard; this overrides it, while the name Howard still sets the
        // sprite names.
        howard.tag = "Alien";
        howard.transform.position = start;
        var particles = howard.AddComponent<ParticleSystem>();
        GameObject howardHat = Hat(howard, "Shades", "Ross", "Convincing");
        var howardScript = howard.AddComponent<HowardControlScript>();
        howardScript.Hat = howardHat;
        howardScript.controlParticles = particles;
        howardScript.paralyzerBeamPrefab = orb;
        howardScript.howardShip = ship;
    }

    static GameObject Tile(string name, string tag, Vector3 at, Transform parent)
    {
        var tile = new GameObject(name) { tag = tag };
        tile.transform.position = at;
        tile.transform.parent = parent;
        return tile;
    }

    /// <summary>A walking body: tag, layer, physics, sprite and its animations.</summary>
    static GameObject Body(GameObject body, string tag, int layer)
    {
        body.tag = tag;
        body.layer = layer;
        body.AddComponent<Rigidbody2D>();
        // A 0.8 box, smaller than a one-unit wall tile, so a body fits a one-tile gap between
        // walls.
        body.AddComponent<Collider2D>().size = new Vector2(0.8f, 0.8f);
        body.AddComponent<SpriteRenderer>();
        // Sprite names start with the object's name, so Howard's left walk is HowardLeft0 and
        // HowardLeft1.
        body.AddComponent<SpriteAnimator>().animations = Animations(body.name, "");
        return body;
    }

    static GameObject Hat(GameObject wearer, params string[] hats)
    {
        var hat = new GameObject("Hat");
        hat.transform.parent = wearer.transform;
        hat.AddComponent<SpriteRenderer>();
        var animations = new List<SpriteAnimation>();
        // Needs at least one hat name; each adds eight animations, such as "3Left" with sprites
        // "HumanHat3Left0" and "HumanHat3Left1".
        foreach (string name in hats) animations.AddRange(Animations(wearer.name + "Hat", name));
        var animator = hat.AddComponent<SpriteAnimator>();
        animator.animations = animations;
        animator.DefaultAnimation = hats[0] + "Idle";
        return hat;
    }

    static List<SpriteAnimation> Animations(string owner, string prefix)
    {
        var list = new List<SpriteAnimation>();
        foreach (string name in BodyAnimations)
            list.Add(new SpriteAnimation
            {
                Name = prefix + name,
                frameDelay = 0.2f,
                Frames = new List<Sprite> { new Sprite(owner + prefix + name + "0"), new Sprite(owner + prefix + name + "1") }
            });
        return list;
    }
}
