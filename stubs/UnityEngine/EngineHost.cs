// Stand-in for Unity's engine (UnityEngine): EngineHost, the driver a host program or a test uses in
// place of Unity's player: register and load scenes, run frames, feed input, set the screen and the
// data folder, register resources and prefabs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "enginehost", "persistent");
        static string _prefsPath;

        /// <summary>Application.OpenURL appends here.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Ticks once a frame, after the coroutines (the tween stand-in moves its values here).</summary>
        public static event Action OnFrame;

        /// <summary>Raised by Reset after the engine's own state is cleared, for other stand-ins' statics.</summary>
        public static event Action OnReset;

        /// <summary>Frames run on this scheduler, so a continuation without a scheduler of its own runs on
        /// the main loop; its queue is drained in each Frame.</summary>
        public static TaskScheduler MainThread
        {
            get { return Engine.scheduler; }
        }

        /// <summary>Debug.Log/LogFormat print only when this is set; warnings and errors always print.</summary>
        public static bool Verbose { get; set; }

        /// <summary>Application.persistentDataPath (created on first use).</summary>
        public static string PersistentDataPath
        {
            get { return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        /// <summary>The PlayerPrefs file; by default "&lt;persistentDataPath&gt;.prefs.json" beside the data folder.</summary>
        public static string PrefsPath
        {
            get { return _prefsPath ?? Path.GetFullPath(PersistentDataPath).TrimEnd('/', '\\') + ".prefs.json"; }
            set { _prefsPath = value; }
        }

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen._width = width;
            Screen._height = height;
            Screen._dpi = dpi;
        }

        // ---- Scenes, resources, prefabs ----

        /// <summary>The builder creates the scene's objects; objects created while it runs belong to the scene.</summary>
        public static void RegisterScene(string name, Action build)
        {
            Engine.sceneBuilders[name] = build;
        }

        /// <summary>Builds the scene, then calls Awake/OnEnable on the components of its active objects;
        /// Start follows before their first Update.</summary>
        public static void LoadScene(string name)
        {
            Engine.RunOnMain(() => Engine.LoadScene(name));
        }

        /// <summary>Root objects of the loaded scenes, in order.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get { return Engine.SceneRoots(); }
        }

        public static void RegisterResource(string path, Object asset)
        {
            Resources.registered[path] = asset;
        }

        /// <summary>Marks the object and its children as an asset: in no scene, no messages, not found by
        /// Find or FindObjectsOfType. Instantiate makes live copies of it.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            Engine.MakeAsset(go);
            return go;
        }

        /// <summary>The id given to the analytics service (Analytics.SetUserId).</summary>
        public static string AnalyticsUserId
        {
            get { return Analytics.Analytics.userId; }
        }

        // ---- Frames ----

        /// <summary>One frame: time advances; queued scene loads; pending Start; FixedUpdate; Update;
        /// coroutines; OnFrame; queued main-thread continuations; deferred Destroy; one-frame input cleared.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Engine.RunOnMain(() => Engine.FrameBody(deltaTime));
            Input.EndFrame();
        }

        /// <summary>Runs the action now as main-loop work, as Unity's event system dispatches a click inside
        /// a frame: on the main-thread scheduler with its synchronization context, so the continuations it
        /// starts come back to the main loop; then the continuations queued so far and deferred destroys.
        /// Hosts and tests call button.onClick.Invoke() and set input texts through this.</summary>
        public static void RunOnMain(Action action)
        {
            Engine.RunOnMain(action);
        }

        internal static void RaiseOnFrame()
        {
            try
            {
                OnFrame?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>True while a coroutine waits on an AsyncOperation (a scene load, a web request) that is
        /// not done yet.</summary>
        public static bool Busy
        {
            get { return Engine.Busy; }
        }

        /// <summary>Runs frames until done() or maxSeconds of game time have passed; while Busy, frames
        /// also sleep a little and go on until maxSeconds of real time. Returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double start = Engine.time;
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                bool busy = Busy;
                if (Engine.time - start >= maxSeconds && (!busy || watch.Elapsed.TotalSeconds >= maxSeconds)) return false;
                Frame();
                if (busy) Thread.Sleep(2);
            }
            return true;
        }

        // ---- Input ----

        /// <summary>The key is down in the coming frame (GetKeyDown/GetKey/anyKey), up the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.pendingKeys.Add(key);
        }

        /// <summary>Mouse button 0 goes down and up in the coming frame at that point, with a one-frame touch there.</summary>
        public static void Tap(Vector2 screenPos)
        {
            Input.pendingTap = true;
            Input.pendingTapPosition = screenPos;
            Input.pendingTouches.Add(new UnityEngine.Touch { position = screenPos });
        }

        /// <summary>A touch held at that point for the coming frame only (swipes are a touch per frame).</summary>
        public static void Touch(Vector2 screenPos)
        {
            Input.pendingTouches.Add(new UnityEngine.Touch { position = screenPos });
        }

        /// <summary>Destroys everything and clears scenes, registrations, time, input, loaded PlayerPrefs,
        /// URLs and the other statics of the stand-in. Settings stay: data folder, prefs path, platform,
        /// screen size, Verbose; so do the OnFrame handlers.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Input.Reset();
            Resources.registered.Clear();
            PlayerPrefs.Forget();
            OpenedUrls.Clear();
            Application.targetFrameRate = -1;
            Analytics.Analytics.userId = null;
            Screen.Reset();
            OnReset?.Invoke();
        }
    }
}
