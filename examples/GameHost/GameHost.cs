/*
 * Runs the game inside this process and lets the player drive it from text commands. Boot fills
 * the plug-in and config folders, hooks assembly resolution, loads the plug-ins and starts the
 * game. RunUntil and Wait then step the engine one frame at a time on a real-time schedule.
 * Execute splits a command line with Split; Call and Set reach their target through Resolve, which
 * finds a live component or a static class and follows member chains by reflection. Screen prints
 * the active UI tree as text. Program.cs calls Boot once, then alternates RunUntil and Execute.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameHost;

/// <summary>
/// Does the host's part: lays out the game folder as BepInEx has it, loads DawnLib and the plug-in from their build output,
/// starts the game, runs the frames in real time and carries out the player's commands.
/// </summary>
public static class Host
{
    /// <summary>
    /// Length of one frame: 0.02 s, so RunUntil aims at 50 frames a second.
    /// </summary>
    private const float FrameSeconds = 0.02f;

    public static void Boot(string gameRoot, string conductor, string username, ulong steamId)
    {
        EngineLoop.Init();
        // The game root is set before PluginPath and ConfigPath are read below, since those
        // folders lie under it.
        Paths.SetGameRoot(gameRoot);
        // Each entry is (plug-in folder name, project folder in the repository, main assembly).
        // Each project's build output is copied to a folder of that name under PluginPath, and the
        // list keeps the full path of each main assembly, e.g.
        // PluginPath/Diomedes/Diomedes.Client.dll.
        var plugins = new[] { ("DawnLib", "stubs/DawnLib", "DawnLib.dll"), ("Diomedes", "Diomedes.Client", "Diomedes.Client.dll") }
            .Select(p => Path.Combine(CopyBuildOutput(p.Item2, Path.Combine(Paths.PluginPath, p.Item1)), p.Item3))
            .ToList();
        // When the default context can't find an assembly, name.dll is looked for next to each
        // plug-in's main assembly and the first file found is loaded. When none exists, null is
        // returned and resolution fails as it would without this handler.
        AssemblyLoadContext.Default.Resolving += (context, name) => plugins
            .Select(p => Path.Combine(Path.GetDirectoryName(p)!, name.Name + ".dll"))
            .Where(File.Exists).Select(context.LoadFromAssemblyPath).FirstOrDefault();

        // The address is written before the plug-ins load. Setting Value replaces any address kept
        // in the file from an earlier run, which Bind alone would keep.
        new ConfigFile(Path.Combine(Paths.ConfigPath, "me.valmetia.diomedes.cfg"), true)
            .Bind("Networking", "Conductor Address", conductor).Value = conductor;
        SteamClient.Name = username;
        SteamClient.SteamId = steamId;

        // The plug-ins load only after the resolver and the config are in place, and the game
        // starts after them.
        Chainloader.LoadPlugins(plugins.Select(Assembly.LoadFrom));
        LethalCompanyGame.Boot();
    }

    // The build output of a project of this repository (same configuration as this host) copied to a plug-in folder.
    private static string CopyBuildOutput(string project, string target)
    {
        // AppContext.BaseDirectory is taken to be …/bin/<configuration>/net10.0, so its parent's
        // name is the configuration, e.g. Debug.
        var config = new DirectoryInfo(AppContext.BaseDirectory).Parent!;
        // Four levels above the configuration folder is the repository root, e.g.
        // repo/examples/GameHost/bin/Debug → bin → GameHost → examples → repo.
        var repo = config.Parent!.Parent!.Parent!.Parent!.FullName;
        // The other project's output for the same configuration, e.g.
        // repo/Diomedes.Client/bin/Debug/net10.0.
        var output = Path.Combine(repo, project, "bin", config.Name, "net10.0");
        // Every file is copied, subfolders included, at the same relative path, and copies left
        // from an earlier run are overwritten.
        foreach (var file in Directory.EnumerateFiles(output, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(target, Path.GetRelativePath(output, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(file, to, true);
        }
        return target;
    }

    /// <summary>Runs frames at the game's pace for that many seconds.</summary>
    public static void Wait(float seconds) => RunUntil(() => false, seconds);

    /// <summary>Runs frames at the game's pace until done, or the timeout; true when done.</summary>
    public static bool RunUntil(Func<bool> done, float timeoutSeconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // done is checked before each frame, so a condition that is already true returns true
        // without running a frame. The timeout is only checked once done is false.
        for (var frame = 1; !done(); frame++)
        {
            if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return false;
            EngineLoop.Frame();
            // Frame n should end n × 0.02 s after the start, so a frame that finishes early sleeps
            // the difference. E.g. frame 3 ending at 0.045 s sleeps 0.015 s. When frames run late,
            // the following ones run without sleeping until the clock is back on schedule.
            var ahead = frame * FrameSeconds - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
        return true;
    }

    /// <summary>
    /// Carries out one command: "call Type.member.Method args…", "set Type.member value", "press Key", "wait seconds", "screen", "quit".
    /// Type is the name of a live component type (or a static class), or an active game object's name then one of its components'
    /// types ("HostButton.Button.Press"). Returns false on quit.
    /// </summary>
    public static bool Execute(string line)
    {
        var words = Split(line);
        // An empty or blank line does nothing and keeps the command loop going.
        if (words.Count == 0) return true;
        try
        {
            switch (words[0])
            {
                case "call":
                    // A missing words[1] throws ArgumentOutOfRangeException, which the catch below
                    // reports as a failed command.
                    var result = Call(words[1], words.Skip(2).ToList());
                    // Invoke gives null for a void method, so only methods that return a value
                    // print a result.
                    if (result != null) Console.WriteLine($"= {result}");
                    break;
                case "set":
                    Set(words[1], words[2]);
                    break;
                case "press":
                    // Key names are matched ignoring case, e.g. "enter" gives Key.Enter.
                    Keyboard.current.Press(Enum.Parse<Key>(words[1], true));
                    break;
                case "wait":
                    // The invariant culture makes "0.5" parse the same whatever the system's
                    // locale.
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "quit":
                    Application.Quit();
                    // Returning false ends the command loop in Program.cs.
                    return false;
                default:
                    Console.WriteLine($"Unknown command '{words[0]}'");
                    break;
            }
        }
        catch (Exception e)
        {
            // Reflection wraps an exception thrown inside the invoked member in a
            // TargetInvocationException, so the inner exception's message is shown instead when
            // there is one.
            Console.WriteLine($"Command failed: {(e is TargetInvocationException { InnerException: { } inner } ? inner : e).Message}");
        }
        return true;
    }

    public static object? Call(string path, IReadOnlyList<string> args)
    {
        var (target, type, name) = Resolve(path);
        // Takes the first method of that name that can take this many arguments: no more required
        // parameters than arguments, and no fewer parameters in all. E.g. with two arguments,
        // M(int a, int b = 0, int c = 0) fits and M(int a, int b, int c) does not. Overloads are
        // not ranked, so whichever GetMethods lists first wins.
        var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count)
            ?? throw new MissingMethodException(type.Name, name);
        var parameters = method.GetParameters();
        // Each given argument is converted to its parameter's type, and parameters past the last
        // argument take their declared default values.
        var values = parameters.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        // A static method is invoked without an instance, and an instance method on the object
        // Resolve found.
        return method.Invoke(method.IsStatic ? null : target, values);
    }

    public static void Set(string path, string value)
    {
        var (target, type, name) = Resolve(path);
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        // A property of that name is used before a field. For a static member target is null,
        // which SetValue accepts.
        if (type.GetProperty(name, flags) is { } property) property.SetValue(target, Convert(value, property.PropertyType));
        else if (type.GetField(name, flags) is { } field) field.SetValue(target, Convert(value, field.FieldType));
        else throw new MissingMemberException(type.Name, name);
    }

    // "Type.a.b.last": the live component (or static class) named Type, or "Name.Component.a.last": that component of the active
    // game object named Name; followed through members a and b; last is left to the caller.
    private static (object? target, Type type, string name) Resolve(string path)
    {
        var parts = path.Split('.');
        // The first type in any loaded assembly whose simple name equals the first part, matched
        // with case. Namespaces are not looked at, so of two types with the same name the first
        // found is used.
        var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.Name == parts[0]);
        object? target = null;
        // When no type has that name, the first part is taken as a game object's name and the
        // second as the type of a component on an active object with that name.
        if (type == null)
        {
            target = Object.FindObjectsOfType<Transform>().Where(t => t.name == parts[0] && t.gameObject.activeInHierarchy)
                .SelectMany(t => t.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == parts[1])
                ?? throw new InvalidOperationException($"No live component or game object named {parts[0]}");
            type = target.GetType();
            // The object name is dropped so that parts starts with the type again, as it does in
            // the other branches.
            parts = parts[1..];
        }
        else if (typeof(Object).IsAssignableFrom(type))
            target = Object.FindObjectsOfType(type).FirstOrDefault() ?? throw new InvalidOperationException($"No live {type.Name}");
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        // The names between the type and the last one are followed in turn. E.g.
        // "Menu.panel.title.SetText" follows panel, then title, and returns SetText; a path like
        // "Type.last" follows nothing.
        foreach (var member in parts[1..^1])
        {
            target = type.GetProperty(member, flags) is { } p ? p.GetValue(target)
                : type.GetField(member, flags)?.GetValue(target) ?? throw new MissingMemberException(type.Name, member);
            // The next member is looked up on the runtime type of the value just reached, not on
            // the declared type of the member.
            type = target?.GetType() ?? throw new NullReferenceException($"{member} is null");
        }
        return (target, type, parts[^1]);
    }

    private static IEnumerable<Type> SafeTypes(Assembly assembly)
    {
        // An assembly that fails to load some of its types still gives the ones that loaded. The
        // failed entries are null and OfType drops them.
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); }
    }

    private static object? Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        // Any other type goes through Convert.ChangeType with the invariant culture, and a
        // nullable type converts to its underlying type, e.g. "5" for an int? gives 5.
        return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    private static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, hadQuotes = false;
        // A trailing space is appended so the last word is added by the same branch as the others.
        foreach (var c in line.Trim() + " ")
        {
            // Quote marks switch quoting on and off and are not kept. Inside quotes, spaces belong
            // to the word, e.g. set A.b "two words" gives [set, A.b, two words].
            if (c == '"') { quoted = !quoted; hadQuotes = true; }
            else if (c == ' ' && !quoted)
            {
                // Runs of spaces add no empty words, but a pair of quotes does, so "" passes an
                // empty string as an argument.
                if (word.Length > 0 || hadQuotes) words.Add(word.ToString());
                word.Clear();
                hadQuotes = false;
            }
            else word.Append(c);
        }
        return words;
    }

    /// <summary>The active UI objects with their texts, one a line, indented by depth.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        void Print(Transform t, int depth)
        {
            // activeSelf is checked at each level before recursing, so an inactive object hides
            // its whole subtree, even descendants that are active themselves.
            if (!t.gameObject.activeSelf) return;
            // Each component gives at most one text. Input fields show their content; other texts
            // show theirs unless they sit inside an input field, which already shows its entry;
            // buttons show whether they can be pressed. Any other component gives nothing.
            var texts = t.GetComponents<Component>().Select(c => c switch
            {
                TMP_InputField input => $"[input: {input.text}]",
                TMP_Text text when text.GetComponentInParent<TMP_InputField>() == null => text.text,
                Button button => button.interactable ? "[button]" : "[button, disabled]",
                _ => null,
            }).OfType<string>().ToList();
            // Only objects with something to show get a line, indented two spaces per depth, e.g.
            // "  Panel: [button]". Their children are visited either way.
            if (texts.Count > 0) screen.AppendLine($"{new string(' ', depth * 2)}{t.name}: {string.Join(" ", texts)}");
            foreach (Transform child in t) Print(child, depth + 1);
        }
        // Printing starts at each root transform, one with no parent, and recurses down through
        // its children.
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Print(root, 0);
        return screen.ToString();
    }
}
