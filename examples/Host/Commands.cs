/* The host's start and command loop: it copies the data files to a private folder, loads the game scene
 * and then does, line by line from standard input, what a player or designer does (touch, a button click,
 * a collision, a console command, time passing). The frame loop runs only when told to. */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AlreNor.Hub;
using AlreNor.Template;
using MobileConsole;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Reads commands from standard input and runs them against the live scene. Execute handles one
    /// line, and Click, Member, Parse and Find turn names and text into objects, members and values
    /// by reflection.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// These are instance members of any visibility. Static members are not found by set, by
        /// Click's method calls or by Member's path walk.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The streaming assets are copied only when GAME_STREAMING_ASSETS is unset or empty. The
        /// loop ends on a quit request, on end of input, or when Execute returns false;
        /// PlayerPrefs.Save runs after any of these, but not if an exception escapes BuildGame.
        /// </summary>
        public static void Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS")))
            {
                string from = Application.streamingAssetsPath, to = Path.Combine(Application.persistentDataPath, "StreamingAssets");
                // Deleting the previous copy first keeps files removed from the source from
                // lingering. It also matters because File.Copy without overwrite throws when the
                // target file already exists.
                if (Directory.Exists(to)) Directory.Delete(to, true);
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    // The relative path keeps subfolders: from/a/b.json lands at to/a/b.json.
                    string target = Path.Combine(to, Path.GetRelativePath(from, file));
                    // File.Copy does not create folders, so each target folder is made first. This
                    // is a no-op when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                // This is set before Scene.BuildGame, so the scene setup already reads the private
                // copy.
                Application.streamingAssetsPath = to;
            }
            Scene.BuildGame();
            string line;
            // The quit flag is tested before reading, so a quit raised by the last command stops
            // the loop without consuming another input line.
            while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null && Execute(line)) { }
            PlayerPrefs.Save();
        }

        /// <summary>Runs one command line; false after quit.</summary>
        public static bool Execute(string line)
        {
            // Words are separated by spaces, and runs of spaces give no empty words. Command names
            // are matched case-sensitively.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are treated as comments: they are neither
            // echoed nor run.
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            // The echo pairs each output in the log with the command that produced it.
            Console.WriteLine("> " + line.Trim());
            try
            {
                switch (w[0])
                {
                    case "frames":
                        // A missing or non-numeric count throws and is printed as an error. A
                        // count of zero or less steps no frame, and a quit request stops the loop
                        // early.
                        for (int i = int.Parse(w[1]); i > 0 && !EngineLoop.QuitRequested; i--)
                        {
                            EngineLoop.Step();
                            Thread.Sleep(1);
                        }
                        break;
                    case "press":
                    case "release":
                        // Button 0 stays down from press until a later release; nothing here
                        // releases it.
                        Input.SetMouseButton(0, w[0] == "press");
                        break;
                    case "key":
                        // The key name is parsed case-insensitively, so "space" and "Space" give
                        // the same KeyCode. An unknown name throws and is reported.
                        var key = Enum.Parse<KeyCode>(w[1], true);
                        // The key goes down and up within this one command, with no frame stepped
                        // in between.
                        Input.SetKey(key, true);
                        Input.SetKey(key, false);
                        break;
                    case "click":
                        // "click Name" presses Name's Button. "click Name Comp.Method a b" calls
                        // that method with the parsed arguments.
                        Click(Find(w[1]), w.Skip(2).ToArray());
                        break;
                    case "set":
                        // w[2] is a dotted path such as "Comp.field.target". Member walks it and
                        // returns the object that owns the last part, which comes back in field.
                        object owner = Member(Find(w[1]), w[2], out string field);
                        if (owner.GetType().GetProperty(field, Members) is PropertyInfo typed) typed.SetValue(owner, Parse(w[3], typed.PropertyType)); // typed text
                        else
                        {
                            // This gives a readable message instead of the NullReferenceException
                            // that SetValue on a null FieldInfo would raise.
                            FieldInfo f = owner.GetType().GetField(field, Members) ?? throw new ArgumentException("no field " + field);
                            f.SetValue(owner, Parse(w[3], f.FieldType));
                        }
                        break;
                    case "collide":
                    case "trigger":
                        // Both names are resolved before any message is sent, so a bad second name
                        // fails with nothing delivered.
                        GameObject a = Find(w[1]), b = Find(w[2]);
                        // Four messages are sent: Enter2D to a then to b, then Stay2D to a then to
                        // b. Each side is given the other as the partner. No Exit message is ever
                        // sent.
                        foreach (string phase in new[] { "Enter2D", "Stay2D" })
                            foreach (var (to, from) in new[] { (a, b), (b, a) })
                                EngineLoop.Send(to, w[0] == "collide" ? "OnCollision" + phase : "OnTrigger" + phase,
                                    w[0] == "collide" ? new Collision2D(from) : (object)(from.GetComponent<Collider2D>() ?? from.AddComponent<BoxCollider2D>()));
                        break;
                    case "console":
                        // If the console button cannot be clicked (not interactable, or covered by
                        // a lock), Click throws and the console command itself is not run.
                        Click(Find("ConsoleButton"), new string[0]); // the console opens only where its gate lets the player in
                        // All words without '=' form the command name, so names may contain
                        // spaces. In each key=value word only the first '=' splits, so "n=5=x"
                        // gives the key n the value "5=x". A repeated key makes ToDictionary
                        // throw, which is reported.
                        string name = string.Join(" ", w.Skip(1).Where(x => !x.Contains('=')));
                        var values = w.Skip(1).Where(x => x.Contains('=')).ToDictionary(x => x.Split('=')[0], x => x.Substring(x.IndexOf('=') + 1));
                        if (!LogConsole.ExecuteCommand(name, values)) Console.WriteLine("no console command " + name + "; there are: " + string.Join(", ", LogConsole.CommandNames));
                        break;
                    case "add":
                        // Every word after "add" is taken as a component type, including the last
                        // one, which also names the object. For example, "add Rigidbody2D Target"
                        // needs Target to be a component type too.
                        var go = new GameObject(w.Last());
                        // The object stays inactive while its components are added and filled.
                        // They are switched on together only after Fill has set their fields.
                        go.SetActive(false);
                        foreach (string type in w.Skip(1)) Scene.Fill(go.AddComponent(Type(type)));
                        go.SetActive(true);
                        break;
                    case "load":
                        // The hub scene cannot be loaded directly; it is reached only through the
                        // template scene's HubButton.
                        if (w[1] == Scene.Hub) throw new ArgumentException("the hub opens from the Template's HubButton");
                        SceneManager.LoadScene(w[1]);
                        break;
                    case "show":
                        Show();
                        break;
                    case "quit":
                        return false;
                    default:
                        // An unknown command only prints the list of known ones, and the loop goes
                        // on.
                        Console.WriteLine("unknown command " + w[0] + " (frames, press, release, key, click, set, collide, trigger, console, add, load, show, quit)");
                        break;
                }
            }
            catch (Exception e)
            {
                // Reflection calls wrap the thrown exception in TargetInvocationException, so the
                // inner message is printed instead. Any error still returns true and the loop
                // continues.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
            // Only "quit" returns false.
            return true;
        }

        /// <summary>Invokes the Button's onClick (refused when it is not interactable or its lock overlay lies over it), or calls Component[.field...].Method with the arguments parsed to its parameter types.</summary>
        static void Click(GameObject go, string[] call)
        {
            // With no extra words, the Button is pressed as a player would press it, after the
            // same checks a player would meet.
            if (call.Length == 0)
            {
                Button button = go.GetComponent<Button>() ?? throw new ArgumentException(go.name + " has no Button");
                if (!button.interactable) throw new ArgumentException(go.name + " is not interactable");
                // Any active direct child whose name ends in "Locked" blocks the click, such as
                // the ChallengeModeLocked overlay that Scene.BuildUI puts on the challenge button.
                if (go.transform.Cast<Transform>().Any(c => c.gameObject.activeSelf && c.name.EndsWith("Locked"))) throw new ArgumentException(go.name + " is covered by its lock");
                button.onClick.Invoke();
                return;
            }
            // call[0] names the method path, for example "UIManager.StartGame". target is the
            // component (or a nested value) and name is the method.
            object target = Member(go, call[0], out string name);
            string[] args = call.Skip(1).ToArray();
            // The first method is taken whose name matches, whose parameter count is at least the
            // number of arguments, and whose remaining parameters are all optional. Overloads are
            // chosen in GetMethods order. If none fits, First throws.
            MethodInfo method = target.GetType().GetMethods(Members).First(m => m.Name == name
                && m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
            // Given arguments are parsed to the parameter types; parameters past them get their
            // default values.
            object result = method.Invoke(target, method.GetParameters().Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray());
            // void methods return null and print nothing. Return types whose name begins with
            // IPromise are not printed either.
            if (result != null && !method.ReturnType.Name.StartsWith("IPromise")) Console.WriteLine("= " + result);
        }

        /// <summary>The object that "Component.field....last" names up to its last part (given in last).</summary>
        static object Member(GameObject go, string path, out string last)
        {
            // For "ShopManager.selected.product", the component is ShopManager, "selected" is
            // walked, and last is "product".
            string[] parts = path.Split('.');
            // The match goes by simple type name on the type or any of its base types, so naming a
            // base class finds a subclass component. The first matching component wins.
            object target = go.GetComponents<Component>().FirstOrDefault(c => IsA(c.GetType(), parts[0]))
                ?? throw new ArgumentException(go.name + " has no " + parts[0]);
            // Each middle part is read as a field first, then as a property. A name that is
            // neither fails with an exception, which Execute reports.
            for (int i = 1; i < parts.Length - 1; i++)
                target = target.GetType().GetField(parts[i], Members)?.GetValue(target) ?? target.GetType().GetProperty(parts[i], Members).GetValue(target);
            // With a one-part path, the same word serves as both the component and last.
            last = parts[parts.Length - 1];
            return target;
        }

        /// <summary>
        /// This walks BaseType up to null, comparing the simple Name only, without the namespace.
        /// </summary>
        static bool IsA(Type t, string name) => t != null && (t.Name == name || IsA(t.BaseType, name));

        /// <summary>
        /// Enums are parsed case-insensitively, GameObjects and Components are resolved through
        /// Find, and everything else goes through Convert with the invariant culture, so "0.5"
        /// parses the same on any locale. A found object lacking the component gives null.
        /// </summary>
        static object Parse(string s, Type t)
        {
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(GameObject)) return Find(s);
            if (typeof(Component).IsAssignableFrom(t)) return Find(s).GetComponent(t);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        /// <summary>An active object by name or path end ("Menu/PlayButton"), a copy by its original's names ("Player" for
        /// "Player(Clone)"); "Name[2]" is the third of that name.</summary>
        public static GameObject Find(string name)
        {
            // A trailing [n] selects the n-th match, counting from 0: "Row[2]" searches "Row" and
            // skips two matches.
            Match m = Regex.Match(name, @"^(.*)\[(\d+)\]$");
            int index = m.Success ? int.Parse(m.Groups[2].Value) : 0;
            if (m.Success) name = m.Groups[1].Value;
            // FindObjectsOfType returns active objects only, so inactive objects (such as the
            // Prefabs children) cannot be named.
            var all = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).ToList();
            // Exact paths are tried first. Only when nothing matches is "(Clone)" stripped from
            // every path, so "Player" reaches "Player(Clone)" only if no object is named Player.
            // The index counts within the pass that matches.
            foreach (bool copies in new[] { false, true })
            {
                // The leading "/" makes only whole names match: "/Menu/PlayButton" ends with
                // "/PlayButton" but not with "/Button".
                GameObject found = all.Where(g => ("/" + (copies ? PathOf(g).Replace("(Clone)", "") : PathOf(g))).EndsWith("/" + name)).Skip(index).FirstOrDefault();
                if (found != null) return found;
            }
            throw new ArgumentException("no active object " + name);
        }

        /// <summary>
        /// The path runs from the root, with each name joined by "/".
        /// </summary>
        static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>
        /// Only the game's assembly and the engine's assembly are searched, by simple or full name,
        /// and only Component types count. The first match wins.
        /// </summary>
        static Type Type(string name) => new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) ?? throw new ArgumentException("no component " + name);

        /// <summary>Prints the screens shown and the key values.</summary>
        static void Show()
        {
            GameManager gm = GameManager.Instance;
            // Without a GameManager, as in the hub and template scenes, only the scene name, its
            // root objects and any page state are printed.
            if (gm == null)
            {
                var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.name);
                var pager = UnityEngine.Object.FindObjectOfType<PageManager>();
                bool hub = UnityEngine.Object.FindObjectOfType<HubPageController>() != null;
                Console.WriteLine("scene " + SceneManager.GetActiveScene().name + ": " + string.Join(", ", roots)
                    + (pager != null ? " | page " + pager.Status : "") + (hub ? " | hub page " + HubPageController.IndexPage : ""));
                return;
            }
            UIManager ui = gm.uiManager;
            // Only canvases active in the hierarchy are listed, always in this fixed order.
            var screens = new[] { ("menu", ui.mainMenuCanvas), ("game", ui.inGameCanvas), ("pause", ui.pauseCanvas), ("end", ui.endGameCanvas), ("shop", ui.shopCanvas) }
                .Where(s => s.Item2.activeInHierarchy).Select(s => s.Item1);
            ShopManager shop = gm.shopManager;
            Console.WriteLine("screens: " + string.Join(" ", screens) + " | mode " + gm.levelManager.gameMode + " | levels "
                + string.Join(", ", gm.modeManager.unlockModes.Select(p => p.Key + " " + p.Value.GetCurrentLevel() + (p.Value.isUnlocked() ? "" : " (locked)")))
                + " | time x" + Time.timeScale + " | player " + (PlayerController.player != null ? PlayerController.player.transform.position.ToString() : "none"));
            // A null skins list prints 0 as the total, and a null selection prints an empty id.
            Console.WriteLine("end \"" + ui.endText.text + "\" | cleared \"" + ui.levelClearedText.text + "\" | skins " + shop.nbUnlocked + "/" + (shop.skins?.Count ?? 0)
                + ", selected " + shop.selected?.product.ProductId + " | no ads " + gm.adsManager.hasNoAds);
        }
    }
}
