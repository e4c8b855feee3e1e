/*
 * Runs the game without a window from a script of commands. It parses the options, fixes the data
 * directory, random seed and autopilot flag, registers the scenes and loads "menu". It then reads
 * command lines from standard input on a background thread and runs each one between frames. Run
 * sends each line to Click, Call, ScreenText or the path helpers. Find and Print both name objects
 * through Children and Segment, so every path that `screen` prints can be fed back to `click`,
 * `type` or `call`. Frames is the only place the scene is stepped. The labels set is shared by
 * ScreenText and Print and is cleared at the start of each screen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part. Loads the "menu" scene, runs frames and passes the
/// user's actions, read from standard input one a line, to the scene (see README).
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame is 1/30 s, about 33.3 ms. It is the step passed to PlayerLoop.Step, and, cast to
    /// whole milliseconds (33), it is how long the main loop waits for a line before running an
    /// idle frame.
    /// </summary>
    const float frameTime = 1f / 30f;
    /// <summary>
    /// Frames run at start-up and after every command, so the command's effects (open animations,
    /// replies) have settled before the next line is read. Unpaced that is 5 × 33.3 ms ≈ 0.17 s of
    /// game time.
    /// </summary>
    const int framesAfterCommand = 5;

    /// <summary>--fast: frames as quick as the server answers, not paced to the clock (tests may set it).</summary>
    public static bool fast;
    /// <summary>
    /// Maps a component's short type name to its type, taken from the game's assembly and the UI
    /// assembly. When two types share a name, GroupBy with First keeps only the first, so `call`
    /// can reach one type per short name.
    /// </summary>
    static readonly Dictionary<string, Type> componentTypes = typeof(MainUI).Assembly.GetTypes().Concat(typeof(Text).Assembly.GetTypes())
        .Where(t => typeof(Component).IsAssignableFrom(t)).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

    public static int Main(string[] args)
    {
        // Relative to the current directory until GetFullPath below makes it absolute.
        string data = "ludo-data";
        // Unless --seed is given, the seed comes from the tick count, so separate runs draw
        // different random sequences.
        int seed = Environment.TickCount;
        bool autopilot = false;
        // --data and --seed read the next argument through args[++i], so the loop skips past the
        // value they consume.
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": data = args[++i]; break;
                case "--fast": fast = true; break;
                case "--autopilot": autopilot = true; break;
                case "--seed": seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                // Any unknown argument prints the usage and exits with code 2 before a scene is
                // built.
                default: Console.Error.WriteLine("usage: host [--data DIR] [--fast] [--autopilot] [--seed N]"); return 2;
            }
        }

        PlayerLoop.DataPath = System.IO.Path.GetFullPath(data);
        // CreateDirectory also succeeds when the directory already exists, so a data directory
        // from an earlier run is reused.
        System.IO.Directory.CreateDirectory(PlayerLoop.DataPath);
        // Seeded before any scene exists, so two runs given the same --seed start from the same
        // random state.
        UnityEngine.Random.InitState(seed);
        LBClient.universal.autoPilotHumanTeam = autopilot;
        // Scenes must be registered, and their prefabs made, before the first scene can be loaded
        // by name.
        Scenes.RegisterAll();
        PlayerLoop.LoadFirstScene("menu");
        Frames(framesAfterCommand);

        // stdin is read on its own thread so that, unless --fast, frames keep running in real time
        // while no command is waiting (the computer players, timers and replies go on).
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            // Marks the end of input, so TryTake returns false once the queue is drained and
            // IsCompleted turns true. Both paths in the loop below then leave it.
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        // Ends when the game asks to quit, when `quit` is read, or when input runs out.
        while (!PlayerLoop.QuitRequested)
        {
            string line;
            if (fast)
            {
                // With --fast no idle frames run: the loop blocks until a line arrives. It ends
                // only when input has ended and the queue is empty.
                if (!lines.TryTake(out line, Timeout.Infinite)) break;
            }
            else if (!lines.TryTake(out line, (int)(frameTime * 1000)))
            {
                // The wait timed out or input ended. An empty, completed queue ends the loop;
                // otherwise one idle frame runs, so real time keeps passing between commands.
                if (lines.IsCompleted) break;
                Frames(1);
                continue;
            }
            line = line.Trim();
            // Blank lines and lines starting with # are skipped before the echo, so they print
            // nothing and run no frames.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // The echo comes first, so in the output each command is followed by whatever it
            // printed.
            Console.WriteLine("> " + line);
            try
            {
                // Only `quit` returns false.
                if (!Run(line)) break;
            }
            catch (Exception e)
            {
                // Methods reached through reflection throw TargetInvocationException, so the inner
                // exception is printed instead. After any error the loop goes on to the next line.
                Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
            // A command that made the game request quitting gets no further frames.
            if (!PlayerLoop.QuitRequested) Frames(framesAfterCommand);
        }

        // Reached after `quit` or the end of input without the game asking to quit, so
        // PlayerLoop.Quit runs exactly once either way.
        if (!PlayerLoop.QuitRequested) PlayerLoop.Quit();
        Console.Out.Flush();
        // Ends the process at once with code 0, flushed output included, whatever other threads
        // are still running.
        Environment.Exit(0);
        return 0;
    }

    /// <summary>
    /// Runs frames of 1/30 s, paced to the clock; with --fast as quickly as the server answers:
    /// a frame waits (up to the client's timeout) while a request to the server has no reply yet.
    /// </summary>
    public static void Frames(int count)
    {
        // Stops early once a frame has requested quitting, so no frame runs after the quit.
        for (int i = 0; i < count && !PlayerLoop.QuitRequested; i++)
        {
            var started = DateTime.UtcNow;
            // Under --fast the frame first waits for outstanding server work, so the step sees the
            // reply as if real time had passed.
            if (fast) WaitForReplies();
            PlayerLoop.Step(frameTime);
            // Whatever is left of the 33.3 ms budget. For example, a step that took 10 ms leaves
            // 23 ms to sleep. A step over budget gives left ≤ 0: there is no sleep and no catching
            // up on later frames.
            int left = (int)(frameTime * 1000 - (DateTime.UtcNow - started).TotalMilliseconds);
            if (!fast && left > 0) Thread.Sleep(left);
        }
    }

    /// <summary>
    /// Read by reflection from LBClient's private instance field "pending". If no such field exists
    /// this is null, and the `?.` below ends the wait loop at once.
    /// </summary>
    static readonly FieldInfo pendingField = typeof(LBClient).GetField("pending", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>
    /// Bounds the whole wait at the client's timeout plus one second, shared by the marker wait and
    /// the pending poll.
    /// </summary>
    static void WaitForReplies()
    {
        var deadline = DateTime.UtcNow.AddSeconds(LBClient.timeoutSeconds + 1);
        // Work handed to the background thread (a connect) is done when a marker queued after it runs.
        if (Threading.threading != null)
        {
            // The marker sets this event once the background thread reaches it, which means
            // everything queued before it has run. The wait stops at the deadline if it never
            // does.
            var done = new ManualResetEventSlim();
            Threading.threading.runTaskInBackground(done.Set);
            done.Wait(deadline - DateTime.UtcNow);
        }
        // Yields at least once before pending is first read.
        Thread.Sleep(1);
        // Polls every millisecond while pending is a non-empty collection. It stops as soon as the
        // collection is empty or is not a collection, or when the deadline passes.
        while (DateTime.UtcNow < deadline && pendingField?.GetValue(LBClient.universal) is System.Collections.ICollection p && p.Count > 0)
            Thread.Sleep(1);
    }

    /// <summary>Runs one command; false ends the program.</summary>
    public static bool Run(string line)
    {
        // A null separator splits on whitespace, and the limit of 2 leaves the rest of the line
        // whole. For example, "type Canvas/A b c" gives ["type", "Canvas/A b c"]. The caller only
        // passes trimmed, non-empty lines, so parts[0] exists.
        string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "quit":
                return false;
            case "wait":
                // Seconds become whole frames. For example, "wait 1" is 1 / 0.0333 = 30 frames,
                // while "wait 0.01" rounds to 0 and Math.Max raises it to 1. A number that does
                // not parse throws, and Main prints the error.
                Frames(Math.Max(1, (int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / frameTime)));
                return true;
            case "key":
                if (rest != "escape") { Console.WriteLine("error: only 'key escape' is known"); return true; }
                PlayerLoop.PressKey(KeyCode.Escape);
                return true;
            case "tap":
                {
                    // Fewer than two numbers, or one that does not parse, throws, and Main reports
                    // it as an error.
                    var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // The camera maps a screen point to the world point with the same x and y.
                    PlayerLoop.Touch(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
                    return true;
                }
            case "click":
                Click(rest);
                return true;
            case "type":
                {
                    // SplitPath takes the longest leading run of words that is a path, so a path
                    // holding spaces still works. Everything after it, spaces included, becomes
                    // the text.
                    var (obj, text) = SplitPath(rest);
                    var field = obj == null ? null : obj.GetComponent<InputField>();
                    if (field == null) { Console.WriteLine("error: no input field at " + rest); return true; }
                    // Sets the text directly. There is no per-character typing.
                    field.text = text;
                    return true;
                }
            case "call":
                Call(rest);
                return true;
            case "screen":
                // Write, not WriteLine: ScreenText already ends every line it builds.
                Console.Write(ScreenText());
                return true;
            default:
                Console.WriteLine("error: unknown command " + parts[0] + " (call, click, type, tap, key escape, wait, screen, quit)");
                return true;
        }
    }

    // ---- paths: names from the root joined by '/', the 2nd, 3rd... sibling of one name gets #2, #3 ----

    static List<GameObject> Children(Transform parent)
    {
        // A null parent stands for the scene level, whose members are PlayerLoop's root objects.
        var list = new List<GameObject>();
        if (parent == null) list.AddRange(PlayerLoop.Roots);
        else for (int i = 0; i < parent.childCount; i++) list.Add(parent.GetChild(i).gameObject);
        return list;
    }

    /// <summary>
    /// Counts siblings with the same name up to and including go. For siblings [Text, Button,
    /// Text], the first Text stays "Text" and the second becomes "Text#2". An object not among the
    /// siblings is counted past all of them.
    /// </summary>
    static string Segment(GameObject go, List<GameObject> siblings)
    {
        int n = 0;
        foreach (var s in siblings)
        {
            if (s.name == go.name) n++;
            if (s == go) break;
        }
        return n > 1 ? go.name + "#" + n : go.name;
    }

    /// <summary>The object at a path, or null.</summary>
    public static GameObject Find(string path)
    {
        // Walks down from the roots one segment per level. Each level's siblings are listed
        // afresh, so a path names what is live right now, inactive objects included.
        GameObject current = null;
        foreach (var seg in path.Split('/'))
        {
            var siblings = Children(current == null ? null : current.transform);
            // Matches on the full segment, so "Text#2" finds only the second "Text". A segment
            // with no match makes the whole path null.
            var found = siblings.FirstOrDefault(s => Segment(s, siblings) == seg);
            if (found == null) return null;
            current = found;
        }
        return current;
    }

    /// <summary>The longest leading run of words that is a path, and the rest of the line.</summary>
    static (GameObject, string) SplitPath(string rest)
    {
        // Tries the most words first. For "A B/C hi", it tries "A B/C hi" and then "A B/C", so a
        // path with a space in a name wins over a shorter prefix. If no prefix is a path, it
        // returns null with the whole input.
        var words = rest.Split(' ');
        for (int n = words.Length; n >= 1; n--)
        {
            var go = Find(string.Join(" ", words.Take(n)));
            if (go != null) return (go, string.Join(" ", words.Skip(n)));
        }
        return (null, rest);
    }

    /// <summary>
    /// Checks in order that the object exists, that it is active in the hierarchy, and then whether
    /// it holds a button or a toggle. Each failure prints its own error, and nothing is clicked.
    /// </summary>
    static void Click(string path)
    {
        var go = Find(path);
        if (go == null) { Console.WriteLine("error: nothing at " + path); return; }
        if (!go.activeInHierarchy) { Console.WriteLine("error: " + path + " is not shown"); return; }
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        if (button != null)
        {
            // A disabled button only reports the error; its listeners are not invoked.
            if (!button.interactable) Console.WriteLine("error: " + path + " is disabled");
            else button.onClick.Invoke();
        }
        // A toggle in a group is only turned on, as a tap does.
        else if (toggle != null) toggle.isOn = go.GetComponent<RadioToggle>() != null || !toggle.isOn;
        else Console.WriteLine("error: no button or toggle at " + path);
    }

    // ---- call <Component> <method> [args] ----

    static void Call(string rest)
    {
        // Splits into the type name, the method name and everything after them as one argument
        // line, so `call MainUI foo a b` gives argLine "a b".
        var parts = rest.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2) { Console.WriteLine("error: call <Component> <method> [args]"); return; }
        string typeName = parts[0];
        // Looked up by short name only; see componentTypes.
        if (!componentTypes.TryGetValue(typeName, out var type)) { Console.WriteLine("error: no component type " + typeName); return; }

        // Without a live instance nothing is invoked, static methods included.
        Component target = Live(type);
        if (target == null) { Console.WriteLine("error: no live " + typeName); return; }

        string argLine = parts.Length > 2 ? parts[2] : "";
        // A bound call wins only when no arguments are given. It is keyed as "Type method", for
        // example "MainUI openComputerPanel", and runs the scene's own listener with the argument
        // that listener supplies.
        if (argLine == "" && Scenes.boundCalls.TryGetValue(typeName + " " + parts[1], out var bound)) { bound(); return; }
        var words = argLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Includes non-public and static methods. Inherited methods come too, except those private
        // to a base class.
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == parts[1]).ToList();
        if (methods.Count == 0) { Console.WriteLine("error: " + typeName + " has no method " + parts[1]); return; }
        // Methods declared on the type itself are tried before inherited ones of the same name.
        // The first overload whose parameters all convert is the one invoked.
        foreach (var m in methods.OrderByDescending(m => m.DeclaringType == type))
        {
            var ps = m.GetParameters();
            object[] values;
            // A method with one string parameter takes the whole argument line, spaces included
            // and even when it is empty. It is never split into words.
            if (ps.Length == 1 && ps[0].ParameterType == typeof(string)) values = new object[] { argLine };
            else if (ps.Length != words.Length) continue;
            else
            {
                values = new object[ps.Length];
                bool ok = true;
                // Stops at the first word that fails to convert. That overload is then skipped,
                // and the next one is tried.
                for (int i = 0; i < ps.Length && ok; i++) ok = Convert(words[i], ps[i].ParameterType, out values[i]);
                if (!ok) continue;
            }
            // Static methods are invoked without a target. Exceptions come back wrapped and are
            // unwrapped in Main.
            object result = m.Invoke(m.IsStatic ? null : target, values);
            // Only non-void methods print a result, as "=> value", or "=> null" for a null return.
            if (m.ReturnType != typeof(void)) Console.WriteLine("=> " + (result ?? "null"));
            return;
        }
        // Reached when no overload matched either the whole line as a single string or the word
        // count and types.
        Console.WriteLine("error: no " + typeName + "." + parts[1] + " takes (" + argLine + ")");
    }

    /// <summary>The live component of that exact type (active first, as FindObjectOfType), or one that derives from it.</summary>
    static Component Live(Type type)
    {
        // Searches every root's subtree, inactive objects included, so a component on a hidden
        // panel is still found.
        var all = PlayerLoop.Roots.ToList().SelectMany(r => r.GetComponentsInChildren(type, true)).ToList();
        // Preference order: exact type and active, then exact type, then a derived type that is
        // active, then anything. A null result means no instance exists at all.
        return all.FirstOrDefault(c => c.GetType() == type && c.gameObject.activeInHierarchy)
            ?? all.FirstOrDefault(c => c.GetType() == type)
            ?? all.FirstOrDefault(c => c.gameObject.activeInHierarchy)
            ?? all.FirstOrDefault();
    }

    /// <summary>
    /// Returns true only when a non-null value was produced. Any exception during parsing counts as
    /// no match instead of escaping.
    /// </summary>
    static bool Convert(string word, Type t, out object value)
    {
        value = null;
        var inv = CultureInfo.InvariantCulture;
        try
        {
            if (t == typeof(string)) value = word;
            else if (t == typeof(bool)) value = word == "1" || word.Equals("true", StringComparison.OrdinalIgnoreCase) || word == "on";
            else if (t.IsEnum) value = Enum.Parse(t, word, true);
            else if (t == typeof(float)) value = float.Parse(word, inv);
            else if (t.IsPrimitive) value = System.Convert.ChangeType(long.Parse(word, inv), t, inv);
            else if (t == typeof(GameObject)) value = Find(word);
            else if (typeof(Component).IsAssignableFrom(t))
            {
                var go = Find(word);
                // A path whose object lacks the component also gives null, and the overload is
                // rejected.
                value = go == null ? null : go.GetComponent(t);
            }
            else return false;
        }
        catch (Exception) { return false; }
        // A null value here always means the word could not be used.
        return value != null;
    }

    // ---- screen ----

    /// <summary>What `screen` prints: the active texts, buttons, toggles, input fields, the die and the pawns.</summary>
    public static string ScreenText()
    {
        var sb = new StringBuilder();
        // Must be cleared first: Print fills it with the button labels it has shown and skips
        // those Text components when they come up on their own.
        labels.Clear();
        sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The roots are named with the same Segment rule as Find, so every printed path can be
        // passed back to click, type or call.
        foreach (var root in PlayerLoop.Roots.ToList()) Print(root, Segment(root, Children(null)), sb);
        var board = UnityEngine.Object.FindObjectOfType<LudoBoard>();
        // No turn line is printed when there is no board, or when the current team's slot is
        // empty.
        if (board != null && board.teamMap[board.current] != null)
        {
            var team = board.teamMap[board.current];
            // For example: "turn: team 2 rolled 6, waiting for a pawn". "rolled" is left out while
            // the team's number is 0.
            sb.AppendLine("turn: team " + board.current + (team.currentNum > 0 ? " rolled " + team.currentNum : "")
                + (board.isWaitingForTeamForMove() ? ", waiting for a pawn" : "") + (board.gameEnded ? ", game ended" : ""));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Shared with Print for one ScreenText call. A button is visited before its children, so its
    /// label is recorded before the label's own object is reached.
    /// </summary>
    static readonly HashSet<Text> labels = new HashSet<Text>();

    static void Print(GameObject go, string path, StringBuilder sb)
    {
        // Skips an inactive object together with its whole subtree.
        if (!go.activeInHierarchy) return;
        var button = go.GetComponent<Button>();
        var toggle = go.GetComponent<Toggle>();
        var input = go.GetComponent<InputField>();
        var text = go.GetComponent<Text>();
        var die = go.GetComponent<Die>();
        var pawn = go.GetComponent<Pawn>();
        if (button != null)
        {
            // The first Text with content among the button's own object and its descendants
            // becomes its label, and the label's text is printed on the button's line.
            var label = go.GetComponentsInChildren<Text>().FirstOrDefault(t => !string.IsNullOrEmpty(t.text));
            if (label != null) labels.Add(label);
            // For example: button Canvas/BottomButtons/ShopButton "SHOP", with " (disabled)"
            // appended when the button is not interactable.
            sb.AppendLine("button " + path + (label != null ? " \"" + Flat(label.text) + "\"" : "") + (button.interactable ? "" : " (disabled)"));
        }
        if (toggle != null) sb.AppendLine("toggle " + path + (toggle.isOn ? " on" : " off"));
        if (input != null) sb.AppendLine("input " + path + " \"" + Flat(input.text) + "\"");
        // A text already shown as a button's label is left out here, so it is not printed twice.
        if (text != null && !string.IsNullOrEmpty(text.text) && !labels.Contains(text))
            sb.AppendLine("text " + path + " \"" + Flat(text.text) + "\"");
        // Positions are printed with at most two decimals, so x = -1.5 prints "-1.5" and 0.333
        // prints "0.33". " rolling" is added while the die is animating.
        if (die != null) sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "die {0} at {1:0.##} {2:0.##}{3}", path, go.transform.position.x, go.transform.position.y, die.animating ? " rolling" : ""));
        if (pawn != null && pawn.team != null)
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "pawn team {0} #{1} at {2:0.##} {3:0.##} steps {4}", pawn.team.index, pawn.index, go.transform.position.x, go.transform.position.y, pawn.path.totalSteps));
        var children = Children(go.transform);
        // Each child's path extends the parent's, with the child named among its own siblings.
        foreach (var c in children) Print(c, path + "/" + Segment(c, children), sb);
    }

    /// <summary>
    /// Only "\n" is escaped, so each entry stays on one output line.
    /// </summary>
    static string Flat(string s) => s.Replace("\n", "\\n");
}
