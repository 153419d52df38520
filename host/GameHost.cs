// The start: a console program that does the Unity player's part for the game in src/. It
// registers the prefabs and scenes with the engine stand-in (stubs/UnityEngine), loads the main
// scene, runs the engine's frame loop, turns typed commands into the player's input and prints what
// the screen shows. Every rule of the game comes from src/; nothing here decides how the game plays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class GameHost
{
    /// <summary>The scene that the start loads unless told otherwise.</summary>
    public const string MainSceneName = "Main";

    /// <summary>The scenes that start level 1 stage 1 at once (GameController.useTestLevels on).</summary>
    public static readonly string[] TestSceneNames = { "TesterOneTestScene", "TesterTwoTestScene" };

    /// <summary>Frames the engine runs per second of game input (the stand-in runs 60).</summary>
    public const int FramesPerSecond = 60;

    /// <summary>The folder the Resources/ files are copied to beside the program.</summary>
    public static string ResourcesFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
    }

    /// <summary>The PlayerPrefs file of the current run.</summary>
    public static string PlayerPrefsPath { get; private set; }

    static int exceptionsPrinted;
    static bool quitCommand;

    /// <summary>
    /// A fresh world: resets the engine (PlayerPrefs kept in playerPrefsPath), registers the prefabs
    /// and every scene, loads sceneName and runs one frame. Can be called again in the same process.
    /// </summary>
    public static void Start(string playerPrefsPath, string sceneName = MainSceneName)
    {
        PlayerPrefsPath = Path.GetFullPath(playerPrefsPath);
        exceptionsPrinted = 0;
        quitCommand = false;

        EngineHost.Reset(PlayerPrefsPath, ResourcesFolder);
        PrefabBuilder.RegisterAll();
        RegisterScenes();

        EngineHost.LoadScene(sceneName);
        EngineHost.RunFrames(1);
    }

    static void RegisterScenes()
    {
        EngineHost.RegisterScene(MainSceneName, () => MainScene.Build(false));

        // The names GameController.BeginLevel loads: "Level" + level + "Stage" + stage, 0-based.
        for (int level = 0; level < GameController.NUMBER_OF_LEVELS; level++)
        {
            for (int stage = 0; stage < GameController.NUMBER_OF_STAGES_PER_LEVEL; stage++)
            {
                EngineHost.RegisterScene("Level" + level + "Stage" + stage, StageScene.Build);
            }
        }

        foreach (string name in TestSceneNames)
        {
            EngineHost.RegisterScene(name, () =>
            {
                MainScene.Build(true);
                StageScene.Build();
            });
        }
    }

    /// <summary>
    /// Runs one typed command and writes what it prints, then any exception logged meanwhile.
    /// Returns false once the run should end (quit, or the game called Application.Quit).
    /// </summary>
    public static bool Execute(string line, TextWriter output)
    {
        if (line == null)
        {
            return !quitCommand && !EngineHost.QuitRequested;
        }
        string trimmed = line.Trim();
        if (trimmed.Length > 0 && !trimmed.StartsWith("#", StringComparison.Ordinal) && !quitCommand && !EngineHost.QuitRequested)
        {
            string[] words = trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                Run(words, output);
            }
            catch (CommandException e)
            {
                output.WriteLine("error: " + e.Message);
            }
        }

        PrintNewExceptions(output);

        if (EngineHost.QuitRequested && !quitCommand)
        {
            quitCommand = true;
            output.WriteLine("(the game called Application.Quit; the run ends)");
        }
        return !quitCommand && !EngineHost.QuitRequested;
    }

    /// <summary>
    /// Start options: --scene NAME (Main by default; TesterOneTestScene, TesterTwoTestScene) and
    /// --prefs FILE (player.prefs in the working directory by default). Reads commands from
    /// standard input, one a line, and echoes each as "> command" before what it prints.
    /// </summary>
    public static void Main(string[] args)
    {
        string scene = MainSceneName;
        string prefs = "player.prefs";
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if ((arg == "--scene" || arg == "--prefs") && i + 1 < args.Length)
            {
                if (arg == "--scene") scene = args[++i];
                else prefs = args[++i];
            }
            else if (arg == "--help" || arg == "-h")
            {
                PrintUsage(Console.Out);
                return;
            }
            else
            {
                Console.Error.WriteLine("unknown start option: " + arg);
                PrintUsage(Console.Error);
                Environment.ExitCode = 2;
                return;
            }
        }

        if (scene != MainSceneName && Array.IndexOf(TestSceneNames, scene) < 0)
        {
            Console.Error.WriteLine("unknown scene: " + scene + " (Main, " + string.Join(", ", TestSceneNames) + ")");
            Environment.ExitCode = 2;
            return;
        }

        TextWriter output = Console.Out;
        Start(prefs, scene);
        output.WriteLine("scene " + scene + " loaded; PlayerPrefs in " + PlayerPrefsPath);
        PrintNewExceptions(output);

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }
            if (trimmed.StartsWith("#", StringComparison.Ordinal))
            {
                output.WriteLine(trimmed);
                continue;
            }
            output.WriteLine("> " + trimmed);
            bool goOn = Execute(trimmed, output);
            output.Flush();
            if (!goOn)
            {
                break;
            }
        }
        output.Flush();
    }

    static void PrintUsage(TextWriter w)
    {
        w.WriteLine("usage: Host [--scene Main|TesterOneTestScene|TesterTwoTestScene] [--prefs FILE]");
        w.WriteLine("commands (one a line, from standard input):");
        w.WriteLine("  click NAME            click the visible button with that element or object name (B_START, Stage3)");
        w.WriteLine("  hold KEY SECONDS      hold A, D, W, S or Space for that long");
        w.WriteLine("  press KEY             hold a key for one frame");
        w.WriteLine("  touch X Y [SECONDS]   touch the screen at X,Y (pixels, origin bottom left)");
        w.WriteLine("  drag X Y X2 Y2 [SEC]  touch at X,Y, move to X2,Y2, stay SEC seconds, let go (the thumb stick)");
        w.WriteLine("  tilt X Y              set the device's acceleration to (X, Y, 0)");
        w.WriteLine("  wait SECONDS          run that many seconds of frames");
        w.WriteLine("  menu NAME             call the [ContextMenu(NAME)] methods of the scene's objects");
        w.WriteLine("  show                  print what the screen shows");
        w.WriteLine("  quit                  end the run");
    }

    // ------------------------------------------------------------------ commands

    sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    static void Run(string[] words, TextWriter output)
    {
        string verb = words[0].ToLowerInvariant();
        switch (verb)
        {
            case "click":
                Args(words, 1, 1, "click NAME");
                Click(string.Join(" ", words, 1, words.Length - 1), output);
                break;

            case "hold":
            {
                Args(words, 2, 2, "hold KEY SECONDS");
                KeyCode key = Key(words[1]);
                int frames = Math.Max(1, Frames(Seconds(words[2])));
                EngineHost.SetKey(key, true);
                EngineHost.RunFrames(frames);
                EngineHost.SetKey(key, false);
                break;
            }

            case "press":
            {
                Args(words, 1, 1, "press KEY");
                KeyCode key = Key(words[1]);
                EngineHost.SetKey(key, true);
                EngineHost.RunFrames(1);
                EngineHost.SetKey(key, false);
                break;
            }

            case "touch":
            {
                Args(words, 2, 3, "touch X Y [SECONDS]");
                Vector2 position = new Vector2(Number(words[1]), Number(words[2]));
                TouchScreen(position, position, words.Length > 3 ? Frames(Seconds(words[3])) : 0);
                break;
            }

            case "drag":
                // The thumb stick follows a moving touch.
                Args(words, 4, 5, "drag X Y X2 Y2 [SECONDS]");
                TouchScreen(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])),
                    words.Length > 5 ? Frames(Seconds(words[5])) : 0);
                break;

            case "tilt":
                Args(words, 2, 2, "tilt X Y");
                EngineHost.SetAcceleration(new Vector3(Number(words[1]), Number(words[2]), 0f));
                break;

            case "wait":
                Args(words, 1, 1, "wait SECONDS");
                EngineHost.RunFrames(Frames(Seconds(words[1])));
                break;

            case "menu":
                Args(words, 1, int.MaxValue, "menu NAME");
                Menu(string.Join(" ", words, 1, words.Length - 1), output);
                break;

            case "show":
                Args(words, 0, 0, "show");
                ScreenPrinter.Print(output);
                break;

            case "quit":
            case "exit":
                Args(words, 0, 0, "quit");
                quitCommand = true;
                break;

            default:
                throw new CommandException("unknown command '" + words[0] + "' (click, hold, press, touch, drag, tilt, wait, menu, show, quit)");
        }
    }

    static void Args(string[] words, int min, int max, string usage)
    {
        int count = words.Length - 1;
        if (count < min || count > max)
        {
            throw new CommandException("usage: " + usage);
        }
    }

    static float Number(string word)
    {
        float value;
        if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || float.IsNaN(value) || float.IsInfinity(value))
        {
            throw new CommandException("not a number: '" + word + "'");
        }
        return value;
    }

    static float Seconds(string word)
    {
        float value = Number(word);
        if (value < 0)
        {
            throw new CommandException("seconds can't be negative: '" + word + "'");
        }
        if (value > 24 * 3600)
        {
            throw new CommandException("too many seconds: '" + word + "'");
        }
        return value;
    }

    static int Frames(float seconds)
    {
        return (int)Math.Round(seconds * FramesPerSecond, MidpointRounding.AwayFromZero);
    }

    static KeyCode Key(string word)
    {
        switch (word.ToLowerInvariant())
        {
            case "a": return KeyCode.A;
            case "d": return KeyCode.D;
            case "w": return KeyCode.W;
            case "s": return KeyCode.S;
            case "space": return KeyCode.Space;
        }
        throw new CommandException("unknown key '" + word + "' (A, D, W, S, Space)");
    }

    /// <summary>
    /// One finger: Began at from, Moved to to in the next frame (when it differs), Stationary there
    /// for that many frames, then Ended, then no touch.
    /// </summary>
    static void TouchScreen(Vector2 from, Vector2 to, int frames)
    {
        EngineHost.SetTouches(MakeTouch(from, TouchPhase.Began));
        EngineHost.RunFrames(1);
        if (to != from)
        {
            Touch moved = MakeTouch(to, TouchPhase.Moved);
            moved.deltaPosition = to - from;
            EngineHost.SetTouches(moved);
            EngineHost.RunFrames(1);
        }
        if (frames > 0)
        {
            EngineHost.SetTouches(MakeTouch(to, TouchPhase.Stationary));
            EngineHost.RunFrames(frames);
        }
        EngineHost.SetTouches(MakeTouch(to, TouchPhase.Ended));
        EngineHost.RunFrames(1);
        EngineHost.SetTouches();
    }

    static Touch MakeTouch(Vector2 position, TouchPhase phase)
    {
        Touch touch = new Touch();
        touch.fingerId = 0;
        touch.position = position;
        touch.phase = phase;
        touch.tapCount = 1;
        return touch;
    }

    // A player taps a button once it shows: click waits up to this long for it to appear.
    const int ClickWaitSeconds = 2;

    /// <summary>
    /// Clicks the visible (active in hierarchy) and enabled button whose element enum value or
    /// object name is name, then runs the rest of that frame. With several, the one drawn on top
    /// (last in hierarchy order) is clicked.
    /// </summary>
    static void Click(string name, TextWriter output)
    {
        List<Button> matches = new List<Button>();
        List<Button> disabled = new List<Button>();
        for (int frame = 0; matches.Count == 0 && disabled.Count == 0 && frame <= ClickWaitSeconds * FramesPerSecond; frame++)
        {
            if (frame > 0)
            {
                EngineHost.RunFrames(1);
            }
            foreach (Button button in ScreenPrinter.VisibleButtons())
            {
                bool nameMatches = button.gameObject.name == name || ScreenPrinter.ElementName(button.gameObject) == name;
                if (!nameMatches)
                {
                    continue;
                }
                if (button.enabled)
                {
                    matches.Add(button);
                }
                else
                {
                    disabled.Add(button);
                }
            }
        }

        if (matches.Count == 0)
        {
            if (disabled.Count > 0)
            {
                throw new CommandException("button " + name + " is visible but not enabled");
            }
            throw new CommandException("no visible button " + name);
        }

        Button target = matches[matches.Count - 1];
        if (matches.Count > 1)
        {
            output.WriteLine("(" + matches.Count + " buttons named " + name + "; clicked the one in " + ScreenPrinter.PanelName(target.transform) + ")");
        }

        // The engine logs a listener's exception, as Unity's console does.
        target.onClick.Invoke();
        EngineHost.RunFrames(1);
    }

    /// <summary>
    /// Calls the method marked [ContextMenu(name)] on every behaviour of the active scene objects
    /// that has one, as the editor's context menu does, and says how many were called.
    /// </summary>
    static void Menu(string name, TextWriter output)
    {
        int called = 0;
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            MethodInfo method = FindContextMenuMethod(behaviour.GetType(), name);
            if (method == null)
            {
                continue;
            }
            called++;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        output.WriteLine("called [ContextMenu(\"" + name + "\")] on " + called + " object" + (called == 1 ? "" : "s"));
    }

    static MethodInfo FindContextMenuMethod(Type type, string name)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                ContextMenu menu = method.GetCustomAttribute<ContextMenu>();
                if (menu != null && menu.menuItem == name && method.GetParameters().Length == 0)
                {
                    return method;
                }
            }
        }
        return null;
    }

    // ------------------------------------------------------------------ the log

    /// <summary>Prints the exceptions logged since the last call, like ones grouped with a count.</summary>
    static void PrintNewExceptions(TextWriter output)
    {
        List<string> exceptions = EngineHost.Exceptions;
        if (exceptionsPrinted > exceptions.Count)
        {
            exceptionsPrinted = 0;
        }
        if (exceptionsPrinted == exceptions.Count)
        {
            return;
        }
        foreach (KeyValuePair<string, int> entry in Group(exceptions, exceptionsPrinted))
        {
            output.WriteLine("exception" + (entry.Value > 1 ? " (x" + entry.Value + ")" : "") + ": " + entry.Key);
        }
        exceptionsPrinted = exceptions.Count;
    }

    /// <summary>
    /// A logged exception without the stack frames of the engine's own plumbing (reflection calls,
    /// the stand-in's loop), which differ from call to call: the message and the game's frames.
    /// </summary>
    internal static string Trim(string entry)
    {
        string[] lines = entry.Replace("\r", "").Split('\n');
        List<string> kept = new List<string>();
        foreach (string line in lines)
        {
            string t = line.TrimStart();
            if (t.StartsWith("at System.Reflection.", StringComparison.Ordinal) ||
                t.StartsWith("at InvokeStub_", StringComparison.Ordinal) ||
                t.StartsWith("at UnityEngine.World.", StringComparison.Ordinal) ||
                t.StartsWith("at UnityEngine.EngineHost.", StringComparison.Ordinal) ||
                t.StartsWith("at System.RuntimeMethodHandle.", StringComparison.Ordinal) ||
                t.Length == 0)
            {
                continue;
            }
            kept.Add(kept.Count == 0 ? line : "    " + t);
        }
        return string.Join("\n", kept);
    }

    /// <summary>Identical lines from start on, in first-seen order, with their counts.</summary>
    internal static List<KeyValuePair<string, int>> Group(List<string> lines, int start)
    {
        List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
        Dictionary<string, int> index = new Dictionary<string, int>();
        for (int i = start; i < lines.Count; i++)
        {
            string line = Trim(lines[i] ?? "");
            int at;
            if (index.TryGetValue(line, out at))
            {
                result[at] = new KeyValuePair<string, int>(line, result[at].Value + 1);
            }
            else
            {
                index[line] = result.Count;
                result.Add(new KeyValuePair<string, int>(line, 1));
            }
        }
        return result;
    }
}
