// Plays Unity's part: delivers a person's input (taps on handlers, typing, touches), runs frames and
// tells what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public class Session
    {
        const float WaitCap = 60f;
        const int IdleFrames = 120;
        const int FramesBetweenCommands = 5;

        // Dialogs and fading texts, shown apart from the other texts.
        static readonly string[] Fading = { "TextFadeOutScript", "FadeOutImageText", "FadeOutResources" };

        public bool Quit { get; private set; }

        // Starts the game as the host's start does: Login (or the scene named), then frames until nothing is pending.
        public static Session Start(string apiUrl, string prefsFile, string scene = "Login")
        {
            Frames.Reset();
            StaticData.API_URL = apiUrl;
            PlayerPrefs.FilePath = prefsFile;
            Scenes.Register();
            SceneManager.LoadScene(scene);
            Session session = new Session();
            session.Run("wait");
            return session;
        }

        // Runs one command line; returns what it prints (lines, each ending in a newline).
        public string Run(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return string.Empty;
            }
            string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            try
            {
                switch (parts[0])
                {
                    case "call": return Call(rest);
                    case "set": return SetField(rest);
                    case "click": return Click(rest);
                    case "drag": return Drag(rest);
                    case "swipe": return Swipe(rest);
                    case "wait": return Wait(rest);
                    case "show": return Show(rest);
                    case "pause":
                    case "resume": Frames.Pause(parts[0] == "pause"); Step(FramesBetweenCommands); return string.Empty;
                    case "quit": Quit = true; return string.Empty;
                    default: return "error: unknown command " + parts[0] + "\n";
                }
            }
            catch (Exception e)
            {
                // The game's own throws are caught and logged by the frame loop; what lands here is the command's.
                return "error: " + e.Message + "\n";
            }
        }

        // call Type[.index].Method [arg]: the tap on the control wired to that handler. A control's event reaches a public
        // handler taking nothing, one int, float, string or bool, or the tap's event (a pointer handler); any other method is refused.
        string Call(string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            (Component target, string member) = Target(parts[0]);
            string arg = parts.Length > 1 ? parts[1] : string.Empty;
            MethodInfo method = null;
            object[] values = null;
            foreach (MethodInfo m in Members(target.GetType()).OfType<MethodInfo>().Where(m => m.Name == member && m.IsPublic).OrderBy(m => m.GetParameters().Length))
            {
                ParameterInfo[] ps = m.GetParameters();
                Type type = ps.Length == 1 ? ps[0].ParameterType : null;
                if (ps.Length == 0 && arg.Length == 0)
                {
                    values = new object[0];
                }
                else if (type == typeof(UnityEngine.EventSystems.PointerEventData) && arg.Length == 0)
                {
                    values = new object[] { new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) };
                }
                else if ((type == typeof(int) || type == typeof(float) || type == typeof(string) || type == typeof(bool)) && (arg.Length > 0 || type == typeof(string)))
                {
                    values = new[] { Convert(arg, type) };
                }
                else
                {
                    continue;
                }
                method = m;
                break;
            }
            if (method == null)
            {
                throw new ArgumentException("no public handler " + member + " taking \"" + arg + "\" on " + target.GetType().Name);
            }
            string output = string.Empty;
            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                MethodBase at = new System.Diagnostics.StackTrace(e.InnerException).GetFrame(0)?.GetMethod();
                output = "exception: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message
                    + (at != null ? " (in " + at.DeclaringType?.Name + "." + at.Name + ")" : string.Empty) + "\n";
            }
            Step(FramesBetweenCommands);
            return output;
        }

        // set Type[.index].field text: types into the InputField, or sets the Slider or Toggle.
        string SetField(string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            (Component target, string member) = Target(parts[0]);
            string text = parts.Length > 1 ? parts[1] : string.Empty;
            FieldInfo field = Members(target.GetType()).OfType<FieldInfo>().FirstOrDefault(f => f.Name == member);
            object control = field?.GetValue(target);
            switch (control)
            {
                case InputField input:
                    input.text = text;
                    input.onEndEdit.Invoke(text);
                    break;
                case Slider slider:
                    slider.value = float.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case Toggle toggle:
                    toggle.isOn = (bool)Convert(text, typeof(bool));
                    break;
                default:
                    throw new ArgumentException("no InputField, Slider or Toggle " + member + " on " + target.GetType().Name);
            }
            Step(FramesBetweenCommands);
            return string.Empty;
        }

        // click x y: a touch (and the mouse) down for one frame, up the next.
        string Click(string rest)
        {
            string[] xy = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (xy.Length != 2)
            {
                throw new ArgumentException("click x y");
            }
            Vector2 at = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
            Input.SetTouch(at, TouchPhase.Began);
            Input.SetMouse(at, true);
            Step(1);
            Input.ClearTouches();
            Input.SetTouch(at, TouchPhase.Ended);
            Input.SetMouse(at, false);
            Step(1);
            Input.ClearTouches();
            Step(FramesBetweenCommands);
            return string.Empty;
        }

        // drag x1 y1 x2 y2: a finger down at the first point, moved to the second over 10 frames, lifted there.
        string Drag(string rest)
        {
            float[] p = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (p.Length != 4)
            {
                throw new ArgumentException("drag x1 y1 x2 y2");
            }
            Vector2 from = new Vector2(p[0], p[1]), to = new Vector2(p[2], p[3]);
            Input.SetTouch(from, TouchPhase.Began);
            Step(1);
            for (int i = 1; i <= 10; i++)
            {
                Input.ClearTouches();
                Input.SetTouch(Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved);
                Step(1);
            }
            Input.ClearTouches();
            Input.SetTouch(to, TouchPhase.Ended);
            Step(1);
            Input.ClearTouches();
            Step(FramesBetweenCommands);
            return string.Empty;
        }

        // swipe Type.field dx: a finger drawn dx points across the UI scroller in that field, handed on as Unity's EventSystem
        // and ScrollRect do: begin drag on the scroller's object, its content moved by the distance, end drag.
        string Swipe(string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new ArgumentException("swipe Type.field dx");
            }
            (Component target, string member) = Target(parts[0]);
            ScrollRect scroller = (Members(target.GetType()).OfType<FieldInfo>().FirstOrDefault(f => f.Name == member)?.GetValue(target) as Component)?.GetComponent<ScrollRect>();
            if (scroller == null)
            {
                throw new ArgumentException("no UI scroller " + member + " on " + target.GetType().Name);
            }
            UnityEngine.EventSystems.PointerEventData drag = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            Array.ForEach(scroller.GetComponents<UnityEngine.EventSystems.IBeginDragHandler>(), h => h.OnBeginDrag(drag));
            scroller.content.localPosition += new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), 0f, 0f);
            Step(1);
            Array.ForEach(scroller.GetComponents<UnityEngine.EventSystems.IEndDragHandler>(), h => h.OnEndDrag(drag));
            Step(FramesBetweenCommands);
            return string.Empty;
        }

        // wait: frames until nothing is pending (capped); wait s: frames for s seconds of game time.
        string Wait(string rest)
        {
            float start = Time.time;
            if (rest.Length > 0)
            {
                float seconds = float.Parse(rest, CultureInfo.InvariantCulture);
                // Capped at 20 times the frames, for a game slowed by timeScale.
                for (int n = 0; Time.time - start < seconds && n < (seconds + 1f) * 60f * 20f; n++)
                {
                    Step(1);
                }
                return string.Empty;
            }
            int idle = 0;
            for (int n = 0; idle < IdleFrames; n++)
            {
                if (n >= WaitCap * 60f)
                {
                    return "wait: still busy after " + WaitCap + " s\n";
                }
                Step(1);
                idle = Frames.Idle ? idle + 1 : 0;
            }
            return string.Empty;
        }

        // Runs frames (a frame waits for the replies of the requests in flight).
        static void Step(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frames.Step();
            }
        }

        // show [Type[.index]]: the scene, the open window, dialogs and fading texts, then "path: text"
        // for each active Text and InputField (under that component when given).
        string Show(string rest)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("scene: ").Append(SceneManager.GetActiveScene().name).Append('\n');
            WindowScript window = GuiManager.gui != null ? GuiManager.gui.currentWindow : null;
            sb.Append("window: ").Append(window != null ? window.GetType().Name : "none").Append('\n');
            foreach (WindowScript dialog in UnityEngine.Object.FindObjectsOfType<WindowScript>().Where(w => w.GetType().Name.EndsWith("Dialog")))
            {
                sb.Append("dialog: ").Append(dialog.GetType().Name).Append(": ").Append(string.Join(" | ", Texts(dialog.gameObject).Select(t => t.text))).Append('\n');
            }
            foreach (MonoBehaviour fading in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => Fading.Contains(b.GetType().Name)))
            {
                sb.Append("fading: ").Append(string.Join(" | ", Texts(fading.gameObject).Select(t => t.text))).Append('\n');
            }
            IEnumerable<GameObject> under = rest.Length > 0
                ? new[] { Instance(rest).gameObject }
                : UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null);
            foreach (GameObject root in under)
            {
                foreach ((string path, string text) in Texts(root))
                {
                    sb.Append(path).Append(": ").Append(text).Append('\n');
                }
            }
            if (rest.Length == 0)
            {
                // The world's roots (not UI) hold the map; a prefab left at the root is on the map by its layer.
                foreach (GameObject root in under.Where(g => !(g.transform is RectTransform) || g.layer != 0))
                {
                    foreach (Transform t in root.layer != 0 ? new[] { root.transform } : root.transform.Cast<Transform>())
                    {
                        Map(t, sb);
                    }
                }
            }
            return sb.ToString();
        }

        // "map: path Script @ x,y" for each active object in the world (not UI) carrying a game script, at its
        // screen point.
        static void Map(Transform t, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            MonoBehaviour script = t.GetComponents<MonoBehaviour>().FirstOrDefault(b => b.GetType().Assembly == typeof(GuiManager).Assembly);
            if (script != null)
            {
                Vector3 at = Camera.main.WorldToScreenPoint(t.position);
                sb.Append("map: ").Append(Path(t)).Append(' ').Append(script.GetType().Name).Append(" @ ")
                    .Append(at.x.ToString("F0", CultureInfo.InvariantCulture)).Append(',').Append(at.y.ToString("F0", CultureInfo.InvariantCulture)).Append('\n');
            }
            foreach (Transform child in t)
            {
                Map(child, sb);
            }
        }

        // The non-empty texts of active Text and InputField components, depth first, with their paths.
        static IEnumerable<(string path, string text)> Texts(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                string text = c is Text t && t.enabled ? t.text : c is InputField i && i.enabled ? i.text : null;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    yield return (Path(go.transform), text.Replace("\n", "\\n"));
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                foreach ((string, string) found in Texts(go.transform.GetChild(i).gameObject))
                {
                    yield return found;
                }
            }
        }

        static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }

        // "Type.member" or "Type[i].member".
        static (Component target, string member) Target(string spec)
        {
            int dot = spec.LastIndexOf('.');
            if (dot < 0)
            {
                throw new ArgumentException("expected Type.member, got " + spec);
            }
            return (Instance(spec.Substring(0, dot)), spec.Substring(dot + 1));
        }

        // "Type" or "Type[i]": the i-th active instance of the game's (or the UI's) component type.
        static Component Instance(string typeName)
        {
            int index = 0;
            int bracket = typeName.IndexOf('[');
            if (bracket > 0)
            {
                index = int.Parse(typeName.Substring(bracket + 1).TrimEnd(']'));
                typeName = typeName.Substring(0, bracket);
            }
            Type type = FindType(typeName);
            UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(type);
            if (index >= found.Length)
            {
                throw new ArgumentException("no active " + typeName + (index > 0 ? "[" + index + "]" : string.Empty));
            }
            return (Component)found[index];
        }

        static Type FindType(string name)
        {
            Type type = new[] { typeof(GuiManager).Assembly, typeof(Text).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
            if (type == null)
            {
                throw new ArgumentException("no component type " + name);
            }
            return type;
        }

        // Fields and methods of the type and its bases, public or not.
        static IEnumerable<MemberInfo> Members(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return m;
                }
            }
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(bool))
            {
                return text == "1" || text == "on" || text.ToLowerInvariant() == "true";
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
