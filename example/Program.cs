// The engine's host, as far as the game needs one: starts in the Menu, turns typed commands into
// the keyboard, the mouse and the UI's buttons, runs frames and prints what the screen and speakers show.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the host's clock in gameTime, which only Run advances, so the t= of the status line counts
/// simulated frames and never wall-clock time.
/// </summary>
public static class Program
{
    public const float FrameTime = 0.02f;
    const string Usage = "usage: start | menu | exit | volume V | move DX DY SECONDS | wait SECONDS | click X Y | key E|F | show";
    static float gameTime;

    public static void Main(string[] args)
    {
        // With no argument the map is town.txt beside the executable; any other path is read as
        // given, each line one map row.
        string map = args.Length > 0 ? args[0] : System.IO.Path.Combine(System.AppContext.BaseDirectory, "town.txt");
        // Scenes must be registered before LoadScene, which looks the name up in Host.Scenes and
        // runs its builder.
        Scenes.Register(System.IO.File.ReadAllLines(map));
        SceneManager.LoadScene("Menu");
        // One frame lets each new component's Start run, so the first status line already shows
        // the started Menu.
        Run(FrameTime);
        System.Console.WriteLine(Status());
        string line;
        // Stops when a script calls Application.Quit, which sets QuitRequested, or when input
        // ends.
        while (!Host.QuitRequested && (line = System.Console.ReadLine()) != null)
            System.Console.WriteLine(Command(line));
    }

    /// <summary>Carries out one command and answers with what it shows, or the usage when mistyped.</summary>
    public static string Command(string line)
    {
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // Every word after the first must parse as an invariant-culture number; a word that does
        // not becomes NaN.
        float[] n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        // The case key joins the command with its count of numbers, so "move 1 0 2" becomes
        // "move/3", a wrong count falls to the default, and an empty line gives "" and the usage.
        string command = words.Length > 0 ? words[0] + "/" + n.Length : "";
        // Only key/1 may carry a NaN, since its argument is a letter that its own case checks.
        if (n.Any(float.IsNaN) && command != "key/1") return Usage;
        switch (command)
        {
            case "start/0": Level().StartGame(); Run(FrameTime); break;
            case "menu/0": Level().StartMenu(); Run(FrameTime); break;
            case "exit/0": Level().Exit(); break;
            case "volume/1":
                var slider = GameObject.Find("Volume")?.GetComponent<Slider>();
                if (slider == null) return "no volume slider in this scene";
                slider.value = n[0];
                // The slider only exists in the Menu, so these are the Menu's managers; [0] takes
                // the first one added.
                Object.FindObjectsOfType<MusicManager>()[0].SetVolume(slider);
                Object.FindObjectsOfType<SoundManager>()[0].SetVolume(slider);
                Run(FrameTime);
                break;
            case "move/3":
                if (System.Math.Abs(n[0]) > 1 || System.Math.Abs(n[1]) > 1) return Usage;
                Input.SetAxis("Horizontal", n[0]);
                Input.SetAxis("Vertical", n[1]);
                Run(n[2]);
                // The axes are held for the whole move and then zeroed, or later commands would
                // keep walking.
                Input.SetAxis("Horizontal", 0);
                Input.SetAxis("Vertical", 0);
                break;
            case "wait/1": Run(n[0]); break;
            // The stub camera maps screen to world one to one, so X and Y are world coordinates;
            // the click counts for this one frame only.
            case "click/2": Input.Click(new Vector3(n[0], n[1])); Run(FrameTime); break;
            case "key/1":
                if (words[1] != "E" && words[1] != "F") return Usage;
                Input.PressKey(words[1] == "E" ? KeyCode.E : KeyCode.F);
                Run(FrameTime);
                break;
            // Runs no frame, so show can be repeated without moving the game on.
            case "show/0": return Show() + Status();
            default: return Usage;
        }
        return Status();
    }

    static LevelManager Level() { return Object.FindObjectsOfType<LevelManager>()[0]; }

    /// <summary>Frames of FrameTime for that much game time, with a moment a frame for the path threads.</summary>
    public static void Run(float seconds)
    {
        // The count is seconds / FrameTime rounded half to even: wait 1 gives 50 frames, wait
        // 0.005 rounds 0.25 to none, and zero or negative seconds run nothing.
        for (int i = 0; i < (int)System.Math.Round(seconds / FrameTime); i++)
        {
            Host.Frame(FrameTime);
            gameTime += FrameTime;
            System.Threading.Thread.Sleep(1);
        }
    }

    static string Show()
    {
        var text = new StringBuilder();
        foreach (HumanControlScript human in Object.FindObjectsOfType<HumanControlScript>())
            text.AppendFormat(CultureInfo.InvariantCulture, "human {0} {1}/{2} paralysis {3:0.##}\n", human.transform.position,
                Animation(human.gameObject), Animation(human.Hat), human.paralysisTime);
        foreach (PoliceControlScript cop in Object.FindObjectsOfType<PoliceControlScript>())
            text.AppendFormat("cop {0} {1}\n", cop.transform.position, Animation(cop.gameObject));
        foreach (ControlOrb orb in Object.FindObjectsOfType<ControlOrb>())
            text.AppendFormat("orb {0}\n", orb.transform.position);
        return text.ToString();
    }

    /// <summary>The status line: what the screen and speakers show.</summary>
    public static string Status()
    {
        var text = new StringBuilder();
        text.AppendFormat(CultureInfo.InvariantCulture, "{0} t={1:0.00}", Host.Scene, gameTime);
        // FirstOrDefault gives null in the Menu, which has no world or Howard, so the status there
        // is just the scene and the time.
        WorldController world = Object.FindObjectsOfType<WorldController>().FirstOrDefault();
        HowardControlScript howard = Object.FindObjectsOfType<HowardControlScript>().FirstOrDefault();
        if (world != null)
            text.AppendFormat(CultureInfo.InvariantCulture, " clock={0} score={1} status={2}({3:0.##},{4:0.##},{5:0.##}) humans={6} cops={7} overlay={8:0.00}",
                world.clockDisplay.text, world.scoreDisplay.text, world.statusDisplay.text, world.statusDisplay.color.r, world.statusDisplay.color.g,
                world.statusDisplay.color.b, Object.FindObjectsOfType<HumanControlScript>().Length, Object.FindObjectsOfType<PoliceControlScript>().Length,
                world.dayNightSR.color.a);
        if (howard != null)
            text.AppendFormat(" howard={0} {1}/{2} carrying={3}", howard.transform.position, Animation(howard.gameObject), Animation(howard.Hat),
                howard.carriedHuman != null ? "yes" : "no");
        // Only looping sources that are playing count as music; non-looping sounds stop by
        // themselves and are left out.
        foreach (AudioSource music in Object.FindObjectsOfType<AudioSource>().Where(source => source.loop && source.isPlaying))
            text.AppendFormat(CultureInfo.InvariantCulture, " music={0}@{1:0.00}", music.clip.name, music.volume);
        if (world != null) text.Append(world.gameOverScreen.activeSelf ? " GAME OVER" : "");
        return text.ToString();
    }

    /// <summary>The animation that an object's SpriteAnimator shows, or "-" before it has started.</summary>
    public static string Animation(GameObject body)
    {
        try
        {
            // A null body, or one without a SpriteAnimator, also ends in the catch and gives "-".
            return body.GetComponent<SpriteAnimator>().GetCurrentAnimation();
        }
        catch (System.NullReferenceException)
        {
            return "-";
        }
    }
}
