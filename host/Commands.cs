// The host's commands (one a line on standard input) and the helpers they use: board position, board text, object dump, lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace Host
{
    public static class Commands
    {
        /// <summary>True once the quit command ran; the host stops reading input.</summary>
        public static bool Ended { get; private set; }

        public static void Execute(string line, TextWriter output)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "wait": Need(w, 2); Wait(Float(w[1])); break;
                    case "click": Need(w, 2); Click(w[1], output); break;
                    case "call": Need(w, 3); Call(w[1], w[2], w.Skip(3).ToArray(), output); break;
                    case "set": Need(w, 3); Set(w[1], string.Join(" ", w.Skip(2)), output); break;
                    case "key": Need(w, 2); Player.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Player.Frame(); break;
                    case "tap": Need(w, 3); Tap(Int(w[1]), Int(w[2])); break;
                    case "drag": Need(w, 4); Drag(Int(w[1]), Int(w[2]), w[3]); break;
                    case "board": output.Write(Board()); break;
                    case "dump": output.Write(Dump(w.Length > 1 ? w[1] : null)); break;
                    case "offline": Player.Online = false; break;
                    case "online": Player.Online = true; break;
                    case "pause": Player.Pause(true); break;
                    case "resume": Player.Pause(false); break;
                    case "quit": Player.Quit(); Ended = true; break;
                    default: output.WriteLine("error: unknown command: " + line.Trim()); break;
                }
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                output.WriteLine("error: " + line.Trim() + ": " + e.GetType().Name + ": " + e.Message);
            }
        }

        static void Need(string[] w, int n)
        {
            if (w.Length < n) throw new ArgumentException("missing arguments");
        }

        static int Int(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Runs frames for that many seconds of game time (60 a second), stopping early once Application.Quit was called.</summary>
        public static void Wait(float seconds) { Player.Run(seconds); }

        // ---- click / call / set ----

        /// <summary>Invokes the onClick of the active Button on the object NAME (or on its "btn" child, as on the map's levels).</summary>
        public static void Click(string name, TextWriter output)
        {
            foreach (GameObject go in Objects(true).Where(g => g.name == name))
            {
                Button b = ActiveButton(go) ?? ActiveButton(Ui.Go(go.transform, "btn"));
                if (b == null) continue;
                if (!b.interactable) { output.WriteLine(name + ": the button is not interactable"); return; }
                b.onClick.Invoke();
                return;
            }
            output.WriteLine("error: no active button " + name);
        }

        static Button ActiveButton(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return null;
            return go.GetComponent<Button>();
        }

        /// <summary>Calls a public method of the component TYPE on an active object (loaded scene or DontDestroyOnLoad),
        /// as a button wired in the inspector would. Arguments are converted to the parameter types: a GameObject by object
        /// name, ints, strings. A returned IEnumerator is started as a coroutine on that component; any other return value is printed.</summary>
        public static void Call(string typeName, string methodName, string[] args, TextWriter output)
        {
            Type type = FindType(typeName);
            var target = type == null ? null : UnityEngine.Object.FindObjectOfType(type) as MonoBehaviour;
            if (target == null) { output.WriteLine("error: no active " + typeName + " in the loaded scene"); return; }
            foreach (MethodInfo m in type.GetMethods().Where(m => m.Name == methodName && m.GetParameters().Length == args.Length))
            {
                object[] values;
                if (!ConvertAll(m.GetParameters(), args, out values)) continue;
                object result = m.Invoke(target, values);
                if (result is IEnumerator routine)
                    target.StartCoroutine(routine);
                else if (m.ReturnType != typeof(void))
                    output.WriteLine(typeName + "." + methodName + " = " + Show(result));
                return;
            }
            output.WriteLine("error: no " + typeName + "." + methodName + " taking " + args.Length + " argument(s) [" + string.Join(" ", args) + "]");
        }

        /// <summary>Sets a public static field of a game type.</summary>
        public static void Set(string typeAndField, string value, TextWriter output)
        {
            int dot = typeAndField.LastIndexOf('.');
            FieldInfo f = dot <= 0 ? null : FindType(typeAndField.Substring(0, dot))?.GetField(typeAndField.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
            object v;
            if (f == null) output.WriteLine("error: no static field " + typeAndField);
            else if (!ConvertArg(value, f.FieldType, out v)) output.WriteLine("error: cannot read '" + value + "' as " + f.FieldType.Name);
            else f.SetValue(null, v);
        }

        /// <summary>A type of the game by its name.</summary>
        static Type FindType(string name)
        {
            return typeof(GamePlay).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
        }

        static bool ConvertAll(ParameterInfo[] ps, string[] args, out object[] values)
        {
            values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                if (!ConvertArg(args[i], ps[i].ParameterType, out values[i]))
                    return false;
            return true;
        }

        static bool ConvertArg(string arg, Type t, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(GameObject)) { value = FindObject(arg); return value != null; }
            if (t == typeof(string)) { value = arg; return true; }
            if (t == typeof(int)) { int i; bool ok = int.TryParse(arg, NumberStyles.Integer, inv, out i); value = i; return ok; }
            if (t == typeof(bool)) { bool b; bool ok = bool.TryParse(arg, out b); value = b; return ok; }
            return false;
        }

        static string Show(object o)
        {
            return o == null ? "null" : Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        // ---- objects ----

        /// <summary>Every object of the loaded scenes and the DontDestroyOnLoad ones, breadth first (roots first);
        /// with activeOnly, only objects active in the hierarchy.</summary>
        public static IEnumerable<GameObject> Objects(bool activeOnly)
        {
            var queue = new Queue<GameObject>(Roots());
            while (queue.Count > 0)
            {
                GameObject go = queue.Dequeue();
                if (activeOnly && !go.activeSelf) continue;
                yield return go;
                for (int i = 0; i < go.transform.childCount; i++)
                    queue.Enqueue(go.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>The root objects (the stand-in keeps them for every loaded scene and DontDestroyOnLoad).</summary>
        public static GameObject[] Roots()
        {
            return World.roots.ToArray();
        }

        /// <summary>The object named name: the shallowest active one, else the shallowest inactive one.</summary>
        public static GameObject FindObject(string name)
        {
            return Objects(true).FirstOrDefault(g => g.name == name) ?? Objects(false).FirstOrDefault(g => g.name == name);
        }

        // ---- board input ----

        /// <summary>The screen point of the piece on square (row, col): the square's Position under the items
        /// container, through the game's camera. Row 0 is the bottom row.</summary>
        public static Vector2 SquareScreenPos(int row, int col)
        {
            Square sq = Map.Instance.GetSquare(row, col);
            Transform items = GamePlay.Instance.prefab_items;
            Vector3 world = items.position + Vector3.Scale(items.lossyScale, sq.Position);
            return GamePlay.Instance.mainCamera.WorldToScreenPoint(world);
        }

        /// <summary>Mouse down on the square's piece, then up, one frame each, then a few frames.</summary>
        public static void Tap(int row, int col)
        {
            Vector2 p = SquareScreenPos(row, col);
            Player.MouseDown(p);
            Player.Frame();
            Player.MouseUp(p);
            Player.Frame();
            Player.Run(3 / 60f);
        }

        /// <summary>Mouse down on the square, next frame a move one square toward dir (left, right, up = row+1, down),
        /// past the drag threshold, then mouse up.</summary>
        public static void Drag(int row, int col, string dir)
        {
            Vector2 step;
            switch (dir.ToLowerInvariant())
            {
                case "left": step = new Vector2(-1, 0); break;
                case "right": step = new Vector2(1, 0); break;
                case "up": step = new Vector2(0, 1); break;
                case "down": step = new Vector2(0, -1); break;
                default: throw new ArgumentException("direction is left, right, up or down");
            }
            Vector2 p = SquareScreenPos(row, col);
            GamePlay gp = GamePlay.Instance;
            Vector2 to = p + new Vector2(step.x * Math.Max(gp.SQUARE_WIDTH, gp.ItemDragThresholdX + 1),
                step.y * Math.Max(gp.SQUARE_HEIGHT, gp.ItemDragThresholdY + 1));
            Player.MouseDown(p);
            Player.Frame();
            Player.MouseMove(to);
            Player.Frame();
            Player.MouseUp(to);
            Player.Frame();
            Player.Run(3 / 60f);
        }

        // ---- board ----

        /// <summary>The board, top row (maxRow-1) first, one token a square: R O Y G B V colours, C crocodile, S bag,
        /// L lava, lowercase = on a frozen square, * frozen square without a piece, # hole, . empty; then moves left,
        /// score and each mission as "type current/target".</summary>
        public static string Board()
        {
            if (GamePlay.Instance == null || Map.Instance == null) return "no board\n";
            Map map = Map.Instance;
            var sb = new StringBuilder();
            sb.Append("level ").Append(GamePlay.Instance.currentLevel).Append(' ').Append(map.maxCol).Append('x').Append(map.maxRow).Append('\n');
            for (int row = map.maxRow - 1; row >= 0; row--)
            {
                var tokens = new string[map.maxCol];
                for (int col = 0; col < map.maxCol; col++)
                    tokens[col] = Token(map.GetSquare(row, col));
                sb.Append(string.Join(" ", tokens)).Append('\n');
            }
            sb.Append("moves ").Append(GamePlay.Instance.LimitMoves).Append('\n');
            MissionManager missions = GamePlay.Instance.missionManager;
            Mission score = missions != null ? missions.GetMission(MissionType.score) : null;
            sb.Append("score ").Append(score != null ? score.amount : 0).Append('\n');
            for (int i = 0; i < LevelData.requestMissions.Count; i++)
            {
                Mission target = LevelData.requestMissions[i];
                if (target.missionType == MissionType.score) continue;
                Mission current = missions != null ? missions.GetMission(target.missionType) : null;
                sb.Append(target.missionType).Append(' ').Append(current != null ? current.amount : 0).Append('/').Append(target.amount).Append('\n');
            }
            return sb.ToString();
        }

        static string Token(Square sq)
        {
            if (sq == null) return "#";
            bool frozen = sq.squareType == SquareType.frozen;
            Item item = sq.GetItem();
            if (item == null)
                return frozen ? "*" : sq.squareType == SquareType.empty || sq.squareType == SquareType.none ? "#" : ".";
            string letter;
            switch (item.itemType)
            {
                case ItemType.red: letter = "R"; break;
                case ItemType.orange: letter = "O"; break;
                case ItemType.yellow: letter = "Y"; break;
                case ItemType.green: letter = "G"; break;
                case ItemType.blue: letter = "B"; break;
                case ItemType.violet: letter = "V"; break;
                case ItemType.crocodile: letter = "C"; break;
                case ItemType.bag: letter = "S"; break;
                case ItemType.lava: letter = "L"; break;
                default: letter = "?"; break;
            }
            return frozen ? letter.ToLowerInvariant() : letter;
        }

        // ---- dump ----

        /// <summary>The active object tree from the object NAME (or from every root), two spaces a level, each object
        /// with its Text/TMP text, sprite, Toggle, Slider, Button and Animator parameters.</summary>
        public static string Dump(string name)
        {
            var sb = new StringBuilder();
            if (name == null)
            {
                foreach (GameObject root in Roots())
                    if (root.activeSelf)
                        DumpTree(root, 0, sb);
                return sb.ToString();
            }
            GameObject go = FindObject(name);
            if (go == null) return "error: no object " + name + "\n";
            if (!go.activeInHierarchy) sb.Append("(inactive) ");
            DumpTree(go, 0, sb);
            return sb.ToString();
        }

        static void DumpTree(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(Describe(go)).Append('\n');
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf)
                    DumpTree(child, depth + 1, sb);
            }
        }

        /// <summary>One object's line: name and what its components show.</summary>
        public static string Describe(GameObject go)
        {
            var sb = new StringBuilder(Escape(go.name));
            Text text = go.GetComponent<Text>();
            if (text != null) sb.Append(" text=\"").Append(Escape(text.text)).Append('"');
            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            if (tmp != null) sb.Append(" text=\"").Append(Escape(tmp.text)).Append('"');
            Image image = go.GetComponent<Image>();
            if (image != null && image.sprite != null && image.sprite.name != "") sb.Append(" sprite=").Append(image.sprite.name);
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null) sb.Append(" toggle=").Append(toggle.isOn ? "on" : "off");
            Slider slider = go.GetComponent<Slider>();
            if (slider != null) sb.Append(" slider=").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture));
            Button button = go.GetComponent<Button>();
            if (button != null) sb.Append(button.interactable ? " button" : " button(disabled)");
            Animator animator = go.GetComponent<Animator>();
            if (animator != null)
            {
                var ps = animator.Parameters.Select(kv => kv.Key + "=" + Show(kv.Value)).ToArray();
                if (ps.Length > 0) sb.Append(" animator{").Append(string.Join(", ", ps)).Append('}');
            }
            return sb.ToString();
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                if (c == '\n') sb.Append("\\n");
                else if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (char.IsControl(c)) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
