using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// The player's typed commands, one a line, and the screen printed after each: the loaded
    /// scene, then every active object that shows text (UILabel, UIInput, the world's TextMesh) or
    /// takes a click (or, in the world, a tap), by its path, with its text and whether it is enabled.
    /// </summary>
    public sealed class Commands
    {
        public bool Quit;

        /// <summary>
        /// Carries out one command line and returns what the player prints after it. An exception
        /// thrown by the game's handlers is printed, as the engine logs it, and the player goes on.
        /// </summary>
        public string Run(string line)
        {
            try
            {
                return Act(line);
            }
            catch (Exception e)
            {
                return "Exception: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e) + "\n" + Screen();
            }
        }

        string Act(string line)
        {
            string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return "";
            float number;
            GameObject target;
            switch (words[0])
            {
                case "quit":
                    Quit = true;
                    return "";
                case "screen":
                    return Screen();
                case "wait":
                    if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        return "wait: give the seconds";
                    Wait(number);
                    return Screen();
                case "click":
                    if (words.Length < 2)
                        return "click: give a path";
                    target = Find(string.Join(" ", words.Skip(1)));
                    if (target == null)
                        return "click: no single object at " + string.Join(" ", words.Skip(1));
                    if (!Clickable(target))
                        return "click: " + Path(target) + " takes no click";
                    if (!Enabled(target))
                        return "click: " + Path(target) + " is disabled";
                    target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                    target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                    target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                    UnityHost.Frame();
                    return Screen();
                case "type":
                    if (words.Length < 3)
                        return "type: give a path and the text";
                    target = Find(words[1]);
                    UIInput input = target == null ? null : target.GetComponent<UIInput>();
                    if (input == null)
                        return "type: no single input at " + words[1];
                    input.isSelected = true;
                    // A trailing \n is the Enter key: it submits. Then the input is left, as a tap
                    // elsewhere leaves it.
                    input.value = words[2].EndsWith("\\n") ? words[2].Substring(0, words[2].Length - 2) + "\n" : words[2];
                    input.isSelected = false;
                    UnityHost.Frame();
                    return Screen();
                case "set":
                    // A setting (environment variable) of the game or the server stand-in.
                    if (words.Length < 2)
                        return "set: give a name and a value";
                    Environment.SetEnvironmentVariable(words[1], words.Length > 2 ? words[2] : null);
                    return words[1] + "=" + (words.Length > 2 ? words[2] : "");
                default:
                    MethodInfo extra;
                    if (Extra.TryGetValue(words[0], out extra))
                        return (string)extra.Invoke(null, new object[] { (line.Trim() + " ").Substring(words[0].Length + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) });
                    return "unknown command: " + words[0];
            }
        }

        /// <summary>
        /// Runs frames for the seconds given, at the pace of the clock on the wall as the player
        /// does, so that the server's replies and the game's timers keep step with the frames.
        /// </summary>
        public static void Wait(float seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            float start = Time.unscaledTime;
            while (Time.unscaledTime < start + seconds - 1e-4f)
            {
                UnityHost.Frame();
                double ahead = Time.unscaledTime - start - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        /// <summary>
        /// The commands that jobs need beyond the common ones: each static method of this program
        /// marked [Command("word")], taking the words after it and returning what to print.
        /// </summary>
        static readonly Dictionary<string, MethodInfo> Extra = typeof(Commands).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.IsDefined(typeof(CommandAttribute)))
            .ToDictionary(m => m.GetCustomAttribute<CommandAttribute>().Word);

        /// <summary>The root objects of the loaded scene and of the dialogs, each active object's line.</summary>
        public string Screen()
        {
            StringBuilder text = new StringBuilder();
            BaseSceneName(text);
            foreach (GameObject root in Roots())
                Print(root, text);
            return text.ToString();
        }

        static void BaseSceneName(StringBuilder text)
        {
            Mineria.GUI.BaseScene scene = Mineria.GUI.SceneManager.CurrentScene;
            text.Append("scene ").Append(Application.loadedLevelName);
            if (scene != null)
                text.Append(' ').Append(scene.GetType().Name);
            text.AppendLine();
        }

        static IEnumerable<GameObject> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
        }

        static void Print(GameObject go, StringBuilder text)
        {
            if (!go.activeInHierarchy)
                return;
            UILabel label = go.GetComponent<UILabel>();
            UIInput input = go.GetComponent<UIInput>();
            UIProgressBar bar = go.GetComponent<UIProgressBar>();
            SH.GUI.Control.LoadingBar loading = go.GetComponent<SH.GUI.Control.LoadingBar>();
            bool panel = go.GetComponent<UIPanel>() != null;
            TextMesh mesh = go.GetComponent<TextMesh>();
            bool click = Clickable(go);
            bool tap = !click && Tappable(go);
            if (label != null || input != null || bar != null || loading != null || mesh != null || click || tap || panel)
            {
                text.Append("  ").Append(Path(go));
                if (panel)
                    text.Append(" (panel)");
                if (loading != null)
                    text.Append(string.Format(CultureInfo.InvariantCulture, " {0:0.00} of {1:0.00}", loading.Progress, loading.Target));
                else if (bar != null)
                    text.Append(string.Format(CultureInfo.InvariantCulture, " {0:0.00}", bar.value));
                if (input != null)
                    text.Append(" [").Append(input.value).Append(']');
                else if (label != null)
                    text.Append(" \"").Append((label.text ?? "").Replace("\n", "\\n")).Append('"');
                else if (mesh != null)
                    text.Append(" \"").Append((mesh.text ?? "").Replace("\n", "\\n")).Append('"');
                if (click)
                    text.Append(" (click)");
                else if (tap)
                    text.Append(" (tap)");
                if (!Enabled(go))
                    text.Append(" disabled");
                text.AppendLine();
            }
            for (int i = 0; i < go.transform.childCount; i++)
                Print(go.transform.GetChild(i).gameObject, text);
        }

        /// <summary>An object takes a click when a click handler is set on it or a behaviour of it has OnClick.</summary>
        static bool Clickable(GameObject go)
        {
            UIEventListener listener = go.GetComponent<UIEventListener>();
            if (listener != null && (listener.onClick != null || listener.onPress != null))
                return true;
            foreach (Component c in go.GetComponents(typeof(MonoBehaviour)))
                if (!(c is UIEventListener) && c.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    return true;
            return false;
        }

        /// <summary>
        /// An object of the 3D world (outside the UI) takes a tap, through the main camera, when it
        /// has a box collider: the world's buttons. The tap command delivers it.
        /// </summary>
        static bool Tappable(GameObject go)
        {
            return go.GetComponent<BoxCollider>() != null && NGUITools.FindInParents<UIRoot>(go) == null;
        }

        static bool Enabled(GameObject go)
        {
            Collider collider = go.GetComponent<Collider>();
            UIButton button = go.GetComponent<UIButton>();
            UIWidget widget = go.GetComponent<UIWidget>();
            return (collider == null || collider.enabled) && (button == null || button.isEnabled) && (widget == null || widget.enabled);
        }

        /// <summary>The names from the root down; a name that siblings share gets its place among them, as name[2].</summary>
        public static string Path(GameObject go)
        {
            List<string> names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
                names.Insert(0, Name(t));
            return string.Join("/", names);
        }

        static string Name(Transform t)
        {
            if (t.parent == null)
                return t.name;
            int same = 0, index = 0;
            for (int i = 0; i < t.parent.childCount; i++)
                if (t.parent.GetChild(i).name == t.name)
                {
                    same++;
                    if (t.parent.GetChild(i) == t)
                        index = same;
                }
            return same > 1 ? t.name + "[" + index + "]" : t.name;
        }

        /// <summary>The one active object whose path is the given path or ends with it.</summary>
        public static GameObject Find(string path)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in Roots())
                Collect(root, path, found);
            return found.Count == 1 ? found[0] : null;
        }

        static void Collect(GameObject go, string path, List<GameObject> found)
        {
            if (!go.activeInHierarchy)
                return;
            string full = Path(go);
            if (full == path || full.EndsWith("/" + path))
                found.Add(go);
            for (int i = 0; i < go.transform.childCount; i++)
                Collect(go.transform.GetChild(i).gameObject, path, found);
        }
    }

    /// <summary>Marks a static method string M(string[] words) as the player command of that word.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public readonly string Word;
        public CommandAttribute(string word) { Word = word; }
    }
}
