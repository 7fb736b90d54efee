using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SolviviaHost
{
    /// <summary>
    /// One run of the app as the phone would run it: starts the stand-in server, registers the scenes, loads
    /// "start" and then drives the engine stand-in with the user's commands (tap, type, key, swipe, wait, screen).
    /// Used by Program and by the tests.
    /// </summary>
    public class HostSession : IDisposable
    {
        public const string CanvasName = "Main Canvas";

        StandIn.StandInServer _server;

        public bool Quit { get; private set; }

        /// <summary>
        /// dataDir is persistentDataPath, dbFile the database stand-in's file (SOLVIVIA_DB), accountsFile the sign-in
        /// stand-in's accounts (default dbFile + ".accounts.json"). With settle false the caller runs the first frames
        /// itself (to see the loading overlay).
        /// </summary>
        public HostSession(string dataDir, string dbFile, int width = 1080, int height = 1920, float dpi = 420,
            string accountsFile = null, RuntimePlatform platform = RuntimePlatform.Android, bool settle = true)
        {
            dataDir = Path.GetFullPath(dataDir);
            dbFile = Path.GetFullPath(dbFile);
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.GetDirectoryName(dbFile));

            Environment.SetEnvironmentVariable("SOLVIVIA_DB", dbFile);
            EngineHost.Reset();
            Firebase.Database.FirebaseDatabase.ResetStandIn();
            // a new run of the app: its selections start empty, as in a fresh process
            ZALDELIA.Solvivia.AppManager.CurrentUser = null;
            ZALDELIA.Solvivia.AppManager.CurrentGroup = null;
            ZALDELIA.Solvivia.AppManager.CurrentPlayerSaint = null;
            ZALDELIA.Solvivia.AppManager.CurrentChapter = null;
            ZALDELIA.Solvivia.AppManager.CurrentMission = null;
            ZALDELIA.Solvivia.AppManager.CurrentCard = null;
            EngineHost.PersistentDataPath = dataDir;
            EngineHost.SetScreen(width, height, dpi);
            EngineHost.Platform = platform;

            string content = Path.Combine(AppContext.BaseDirectory, "content");
            _server = new StandIn.StandInServer(content, accountsFile ?? dbFile + ".accounts.json");
            _server.Start();
            Scenes.Register(_server.ContentUrl, _server.AuthUrl, "stand-in-key");

            EngineHost.LoadScene("start");
            if (settle) Settle();
        }

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }
        }

        #region settling

        /// <summary>Game time of one frame at the current Application.targetFrameRate (60 when unset).</summary>
        static float FrameDelta()
        {
            int fps = Application.targetFrameRate;
            if (fps <= 0 || fps > 60) fps = 60;
            return 1f / fps;
        }

        /// <summary>Runs frames for the given game time; sleepMs of real time after each lets background tasks finish.</summary>
        public static void RunFrames(float seconds, int sleepMs = 0)
        {
            float end = Time.time + seconds;
            do
            {
                EngineHost.Frame(FrameDelta());
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
            while (Time.time < end);
        }

        /// <summary>
        /// Runs frames for the given game time, then more in steps of half a second (a few ms of real time per
        /// frame) until no coroutine waits on an unfinished AsyncOperation (EngineHost.Busy) before or after the last
        /// step and the screen did not change during it; at most 30 s of real time.
        /// </summary>
        public static void SettleEngine(float seconds = 1f)
        {
            RunFrames(seconds, 1);
            var watch = Stopwatch.StartNew();
            string before = Views();
            while (watch.Elapsed.TotalSeconds < 30)
            {
                bool busy = EngineHost.Busy;
                RunFrames(0.5f, busy ? 5 : 1);
                string after = Views();
                // busy at the step's start: a request that finished meanwhile is resumed by the next step's frames
                if (!busy && !EngineHost.Busy && after == before) break;
                before = after;
            }
        }

        public void Settle(float seconds = 1f)
        {
            SettleEngine(seconds);
        }

        #endregion

        #region commands

        /// <summary>Executes one command line and returns what it prints (no trailing newline).</summary>
        public string Run(string commandLine)
        {
            string line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";

            int space = line.IndexOf(' ');
            string cmd = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            try
            {
                switch (cmd)
                {
                    case "tap": return Settled(Tap(Unquote(rest)));
                    case "type": return Settled(Type(rest));
                    case "key": return Settled(Key(rest));
                    case "swipe": return Settled(Swipe(rest));
                    case "wait": return Settled(Wait(rest));
                    case "screen": return Screen();
                    case "quit": Quit = true; return "";
                    default: return "error: unknown command '" + cmd + "' (tap, type, key, swipe, wait, screen, quit)";
                }
            }
            catch (Exception e)
            {
                return "error: " + cmd + " threw " + e;
            }
        }

        /// <summary>Settles after a command that did something; a command that printed an error changed nothing.</summary>
        string Settled(string result)
        {
            if (result.Length == 0) Settle();
            return result;
        }

        string Tap(string path)
        {
            string error;
            GameObject go = Resolve(path, out error);
            if (go == null) return error;
            if (!go.activeInHierarchy) return "error: tap " + path + ": not active";
            Button button = go.GetComponent<Button>();
            if (button == null) return "error: tap " + path + ": no Button";
            if (!button.interactable) return "error: tap " + path + ": button not interactable";
            string blocked = BlockingGroup(go.transform) ?? Covered(go.transform);
            if (blocked != null) return "error: tap " + path + ": blocked by " + blocked;

            EngineHost.Tap(ScreenPos(go.transform));
            // as Unity's event system does, inside main-loop work: continuations the click starts come back to the main loop
            EngineHost.RunOnMain(() => button.onClick.Invoke());
            return "";
        }

        /// <summary>type PATH TEXT: PATH may be quoted; unquoted, the longest leading words naming an input field are the path.</summary>
        string Type(string rest)
        {
            string path = null, text = null;
            GameObject go = null;
            string error = "error: type: no input field in '" + rest + "'";
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close < 0) return "error: type: unclosed quote";
                path = rest.Substring(1, close - 1);
                text = Unquote(rest.Substring(close + 1).Trim());
                go = Resolve(path, out error);
            }
            else
            {
                string[] words = rest.Split(' ');
                for (int i = words.Length; i >= 1 && go == null; i--)
                {
                    string candidate = string.Join(" ", words.Take(i));
                    GameObject found = Resolve(candidate, out _);
                    if (found != null && found.GetComponent<TMP_InputField>() != null)
                    {
                        go = found;
                        path = candidate;
                        text = Unquote(string.Join(" ", words.Skip(i)).Trim());
                    }
                }
            }
            if (go == null) return error;
            if (!go.activeInHierarchy) return "error: type " + path + ": not active";
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input == null) return "error: type " + path + ": no TMP_InputField";
            string blocked = BlockingGroup(go.transform);
            if (blocked != null) return "error: type " + path + ": blocked by " + blocked;

            EngineHost.RunOnMain(() =>
            {
                input.Select();
                input.text = text;
            });
            return "";
        }

        string Key(string rest)
        {
            KeyCode key;
            if (!Enum.TryParse(rest.Trim(), true, out key)) return "error: key: unknown KeyCode '" + rest + "'";
            EngineHost.PressKey(key);
            return "";
        }

        /// <summary>swipe PATH left|right: a held touch across 40% of the screen width over 10 frames, at the object's height.</summary>
        string Swipe(string rest)
        {
            int space = rest.LastIndexOf(' ');
            if (space < 0) return "error: swipe PATH left|right";
            string dir = rest.Substring(space + 1).Trim().ToLowerInvariant();
            string path = Unquote(rest.Substring(0, space).Trim());
            if (dir != "left" && dir != "right") return "error: swipe: direction must be left or right";

            string error;
            GameObject go = Resolve(path, out error);
            if (go == null) return error;
            if (!go.activeInHierarchy) return "error: swipe " + path + ": not active";

            float y = ScreenPos(go.transform).y;
            float from = UnityEngine.Screen.width * (dir == "left" ? 0.7f : 0.3f);
            float to = UnityEngine.Screen.width * (dir == "left" ? 0.3f : 0.7f);
            const int steps = 10;
            for (int i = 0; i <= steps; i++)
            {
                EngineHost.Touch(new Vector2(from + (to - from) * i / steps, y));
                EngineHost.Frame(FrameDelta());
            }
            return "";
        }

        string Wait(string rest)
        {
            float seconds;
            if (!float.TryParse(rest.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                return "error: wait SECONDS";
            RunFrames(seconds);
            return "";
        }

        #endregion

        #region finding objects

        static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        static GameObject Root(string name)
        {
            GameObject found = null;
            foreach (GameObject root in EngineHost.Roots)
            {
                if (root == null || root.name != name) continue;
                if (root.activeSelf) return root;
                if (found == null) found = root;
            }
            return found;
        }

        /// <summary>
        /// Absolute "/Root/a/b" or relative to "/Main Canvas"; a segment "name#N" is the N-th (0-based) active
        /// child of that name, a plain name the first active child of that name (else the first inactive one).
        /// </summary>
        public static GameObject Resolve(string path, out string error)
        {
            error = null;
            string p = (path ?? "").Trim();
            List<string> segs = p.Split('/').Where(s => s.Length > 0).ToList();
            string rootName = CanvasName;
            if (p.StartsWith("/"))
            {
                if (segs.Count == 0) { error = "error: empty path"; return null; }
                rootName = segs[0];
                segs.RemoveAt(0);
            }
            GameObject root = Root(rootName);
            if (root == null) { error = "error: " + path + ": no root object '" + rootName + "'"; return null; }

            Transform cur = root.transform;
            foreach (string seg in segs)
            {
                string name = seg;
                int index = -1;
                int hash = seg.LastIndexOf('#');
                if (hash > 0 && int.TryParse(seg.Substring(hash + 1), out index)) name = seg.Substring(0, hash);
                else index = -1;

                List<Transform> named = Children(cur).Where(c => c.name == name).ToList();
                Transform next;
                if (index >= 0) next = named.Where(c => c.gameObject.activeSelf).ElementAtOrDefault(index);
                else next = named.FirstOrDefault(c => c.gameObject.activeSelf) ?? named.FirstOrDefault();
                if (next == null)
                {
                    error = "error: " + path + ": no '" + seg + "' under '" + cur.name + "' (children: " +
                        string.Join(", ", Children(cur).Select(c => c.name + (c.gameObject.activeSelf ? "" : " (inactive)"))) + ")";
                    return null;
                }
                cur = next;
            }
            return cur.gameObject;
        }

        /// <summary>The CanvasGroup on the object or a parent that stops taps, or null.</summary>
        static string BlockingGroup(Transform t)
        {
            for (Transform cur = t; cur != null; cur = cur.parent)
            {
                CanvasGroup cg = cur.GetComponent<CanvasGroup>();
                if (cg == null) continue;
                if (cg.alpha <= 0f) return "CanvasGroup of '" + cur.name + "' (alpha 0)";
                if (!cg.interactable) return "CanvasGroup of '" + cur.name + "' (not interactable)";
                if (!cg.blocksRaycasts) return "CanvasGroup of '" + cur.name + "' (blocksRaycasts off)";
            }
            return null;
        }

        /// <summary>"the Background View" when the object's view lies under the shown full-screen background, else null.</summary>
        static string Covered(Transform t)
        {
            while (t.parent != null && t.parent.name != CanvasName) t = t.parent;
            if (t.parent == null || t.name == "Background View") return null;
            Transform background = t.parent.Find("Background View");
            bool above = background != null && Shown(background) && background.GetSiblingIndex() > t.GetSiblingIndex();
            return above ? "the Background View" : null;
        }

        static Vector2 ScreenPos(Transform t)
        {
            // the canvas is a screen-space overlay: world position is in screen pixels
            return new Vector2(t.position.x, t.position.y);
        }

        static string Unquote(string s)
        {
            s = s ?? "";
            if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"")) return s.Substring(1, s.Length - 2);
            return s;
        }

        #endregion

        #region screen

        /// <summary>
        /// What a user sees: the visible views under "/Main Canvas" top first, down to the full-screen
        /// background, each with its visible texts,
        /// input fields, buttons, images with a sprite and list rows; then the target frame rate.
        /// </summary>
        public string Screen()
        {
            return Views() + "target frame rate: " + Application.targetFrameRate;
        }

        /// <summary>The views part of Screen().</summary>
        static string Views()
        {
            var sb = new StringBuilder();
            GameObject canvas = Root(CanvasName);
            if (canvas == null || !canvas.activeInHierarchy)
            {
                sb.AppendLine("(no " + CanvasName + "; roots: " + string.Join(", ", EngineHost.Roots.Where(r => r != null).Select(r => r.name)) + ")");
            }
            else
            {
                List<Transform> views = Children(canvas.transform).ToList();
                for (int i = views.Count - 1; i >= 0; i--)
                {
                    Transform view = views[i];
                    if (!Shown(view)) continue;
                    CanvasGroup cg = view.GetComponent<CanvasGroup>();
                    bool inert = cg != null && (!cg.interactable || !cg.blocksRaycasts);
                    sb.AppendLine("== " + view.name + " ==" + (inert ? " (not interactable)" : ""));
                    Node(sb, view, SegmentName(view), false);
                    // the background is a full-screen image: the views under it are covered
                    if (view.name == "Background View") break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Active and not faded out by its own CanvasGroup (parents are checked by the walk).</summary>
        static bool Shown(Transform t)
        {
            if (!t.gameObject.activeSelf) return false;
            CanvasGroup cg = t.GetComponent<CanvasGroup>();
            return cg == null || cg.alpha > 0f;
        }

        /// <summary>The name, with "#N" when more than one active sibling has that name.</summary>
        static string SegmentName(Transform t, bool alwaysIndex = false)
        {
            if (t.parent == null) return t.name;
            List<Transform> same = Children(t.parent).Where(c => c.name == t.name && c.gameObject.activeSelf).ToList();
            if (same.Count > 1 || alwaysIndex) return t.name + "#" + same.IndexOf(t);
            return t.name;
        }

        /// <summary>The sprite's name; a sprite made at run time from a downloaded file has none: its size and id then.</summary>
        static string SpriteName(Sprite sprite)
        {
            if (!string.IsNullOrEmpty(sprite.name)) return sprite.name;
            return string.Format("sprite {0}x{1} #{2}", (int)sprite.rect.width, (int)sprite.rect.height, sprite.GetInstanceID());
        }

        static string Flat(string text)
        {
            return text.Replace("\r", "").Replace("\n", "\\n");
        }

        static void Node(StringBuilder sb, Transform t, string path, bool inButton)
        {
            TMP_InputField input = t.GetComponent<TMP_InputField>();
            if (input != null)
            {
                sb.AppendLine("input " + path + ": " + Flat(input.text ?? ""));
                return;
            }

            Button button = t.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                var labels = new List<string>();
                CollectTexts(t, labels, true);
                string label = string.Join(" | ", labels);
                sb.AppendLine("button " + path + (label.Length > 0 ? ": " + label : "") + (button.interactable ? "" : " (disabled)"));
                inButton = true;
            }

            TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
            if (text != null && text.enabled && !inButton && !string.IsNullOrEmpty(text.text))
                sb.AppendLine("text: " + Flat(text.text));

            Image image = t.GetComponent<Image>();
            if (image != null && image.enabled && button == null && image.sprite != null)
                sb.AppendLine("image " + path + ": " + SpriteName(image.sprite));

            bool rows = t.name == "Contents null";
            foreach (Transform c in Children(t))
            {
                if (!Shown(c)) continue;
                if (rows) Row(sb, c, path + "/" + SegmentName(c, true));
                else Node(sb, c, path + "/" + SegmentName(c), inButton);
            }
        }

        /// <summary>A list row: its visible texts joined by " | ", then its buttons as tap paths.</summary>
        static void Row(StringBuilder sb, Transform row, string path)
        {
            var buttons = new List<string>();
            CollectButtons(row, path, buttons);
            sb.AppendLine("row " + path + ": " + string.Join(" | ", VisibleTexts(row)) +
                (buttons.Count > 0 ? "  [tap: " + string.Join(", ", buttons) + "]" : ""));
        }

        static void CollectButtons(Transform t, string path, List<string> buttons)
        {
            Button button = t.GetComponent<Button>();
            if (button != null && button.enabled) buttons.Add(path + (button.interactable ? "" : " (disabled)"));
            foreach (Transform c in Children(t))
            {
                if (Shown(c)) CollectButtons(c, path + "/" + SegmentName(c), buttons);
            }
        }

        /// <summary>Non-empty texts of enabled TextMeshProUGUI on t and its shown descendants, in hierarchy order.</summary>
        static List<string> VisibleTexts(Transform t)
        {
            var texts = new List<string>();
            CollectTexts(t, texts, false);
            return texts;
        }

        /// <summary>With skipNestedButtons, the texts of buttons below t are left out (a button's own label).</summary>
        static void CollectTexts(Transform t, List<string> texts, bool skipNestedButtons)
        {
            TextMeshProUGUI text = t.GetComponent<TextMeshProUGUI>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) texts.Add(Flat(text.text));
            foreach (Transform c in Children(t))
            {
                if (!Shown(c)) continue;
                if (skipNestedButtons && c.GetComponent<Button>() != null) continue;
                CollectTexts(c, texts, skipNestedButtons);
            }
        }

        #endregion
    }
}
