// Stand-in for Unity's engine (UnityEngine): the player loop behind EngineHost. Keeps the objects and
// scenes, calls the MonoBehaviour messages (Awake, OnEnable, Start, FixedUpdate, Update, OnDisable,
// OnDestroy) by reflection, runs coroutines, defers Destroy to the end of the frame, and runs each
// frame on a single-threaded main-thread TaskScheduler so task continuations land on the main loop.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every GameObject in creation order and groups root objects into scenes; only objects
    /// active in a loaded scene count as live and get messages, and objects made into assets move
    /// to a scene that is never loaded. A frame first builds the queued scene loads, with Awake and
    /// OnEnable running on their live objects after the scene's builder returns. It then calls
    /// Start on behaviours not yet started, runs FixedUpdate and then Update, and resumes the
    /// coroutines whose wait is over. Destroy requests collect in a queue and are torn down
    /// (OnDisable, then stopping coroutines, then OnDestroy) inside RunOnMain, after the action and
    /// its queued task continuations have run. Reset empties all of this static state.
    /// </summary>
    internal enum SceneState
    {
        Building,
        Loaded,
        Unloaded,
        Asset
    }

    internal sealed class SceneData
    {
        public string name;
        public SceneState state;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class Engine
    {
        internal static double time;
        internal static float deltaTime;
        internal static int frameCount;

        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        static int _order;
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<SceneData> _scenes = new List<SceneData>();
        internal static readonly SceneData assetScene = new SceneData { name = "(assets)", state = SceneState.Asset };
        static SceneData _building;
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<KeyValuePair<string, AsyncOperation>> pendingSceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();

        internal static readonly MainThreadScheduler scheduler = new MainThreadScheduler();
        static readonly MainThreadContext _context = new MainThreadContext();
        static bool _inMain;

        // ---- Objects and scenes ----

        internal static void Register(GameObject go)
        {
            go.order = ++_order;
            allObjects.Add(go);
        }

        /// <summary>The scene a new root object joins: the one being built, else the last loaded one.</summary>
        internal static SceneData SceneForNew()
        {
            if (_building != null) return _building;
            for (int i = _scenes.Count - 1; i >= 0; i--)
            {
                if (_scenes[i].state == SceneState.Loaded) return _scenes[i];
            }
            return null;
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            go.scene = scene;
            foreach (Transform child in go.transform.children) SetScene(child.gameObject, scene);
        }

        internal static IEnumerable<GameObject> SceneRoots()
        {
            foreach (SceneData scene in _scenes.ToArray())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    if (!root.destroyed) yield return root;
                }
            }
        }

        internal static bool IsLive(GameObject go)
        {
            return !ReferenceEquals(go, null) && !go.destroyed && go.scene != null && go.scene.state == SceneState.Loaded && go.activeInHierarchy;
        }

        internal static List<Object> FindObjects(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in allObjects)
            {
                if (!IsLive(go)) continue;
                if (type == typeof(GameObject)) { result.Add(go); continue; }
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
                }
            }
            return result;
        }

        internal static void LoadScene(string name)
        {
            Action build;
            if (!sceneBuilders.TryGetValue(name, out build)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            var scene = new SceneData { name = name, state = SceneState.Building };
            _scenes.Add(scene);
            SceneData outer = _building;
            _building = scene;
            try
            {
                build();
            }
            finally
            {
                _building = outer;
                scene.state = SceneState.Loaded;
            }
            // Every object exists now: Awake (and OnEnable) on the active ones, in creation order.
            foreach (GameObject go in allObjects.ToArray())
            {
                if (go.scene == scene) RefreshObject(go);
            }
        }

        internal static bool UnloadScene(string name)
        {
            SceneData scene = _scenes.FindLast(s => s.name == name && s.state == SceneState.Loaded);
            if (scene == null)
            {
                Debug.LogError("Scene '" + name + "' is not loaded.");
                return false;
            }
            scene.state = SceneState.Unloaded;
            _scenes.Remove(scene);
            foreach (GameObject root in scene.roots.ToArray()) QueueDestroy(root);
            return true;
        }

        internal static void MakeAsset(GameObject go)
        {
            if (ReferenceEquals(go.transform.parentInternal, null))
            {
                if (go.scene != null) go.scene.roots.Remove(go);
            }
            else
            {
                go.transform.Detach();
            }
            SetScene(go, assetScene);
            RefreshTree(go);
        }

        // ---- Messages ----

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>The most derived parameterless method of that name, public or not.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo mi;
            if (_methods.TryGetValue(key, out mi)) return mi;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && mi == null; t = t.BaseType)
            {
                mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            _methods[key] = mi;
            return mi;
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo mi)
        {
            try
            {
                return mi.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static object Call(MonoBehaviour mb, string message)
        {
            MethodInfo mi = FindMethod(mb.GetType(), message);
            return mi == null ? null : Invoke(mb, mi);
        }

        internal static void RefreshTree(GameObject go)
        {
            RefreshObject(go);
            foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void RefreshObject(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (!ReferenceEquals(mb, null)) RefreshBehaviour(mb);
            }
        }

        /// <summary>Brings a behaviour's messages up to date with its state: Awake once when its object is
        /// first active in a loaded scene, OnEnable/OnDisable as it becomes enabled or not; an object that
        /// is no longer active stops its coroutines.</summary>
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!IsLive(mb.gameObject))
            {
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Call(mb, "OnDisable");
                }
                StopCoroutines(mb, null);
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                _behaviours.Add(mb);
                Call(mb, "Awake");
                if (mb.destroyed || !IsLive(mb.gameObject)) return;
            }
            if (mb.enabled && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && IsLive(mb.gameObject);
        }

        static void RunStarts()
        {
            // Starts can make objects whose Start is due before this frame's Update too.
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    if (mb.started || !Runs(mb)) continue;
                    mb.started = true;
                    any = true;
                    IEnumerator routine = Call(mb, "Start") as IEnumerator;
                    if (routine != null) StartCoroutine(mb, routine, null);
                }
                if (!any) break;
            }
        }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb.started || !Runs(mb)) continue;
                MethodInfo mi = FindMethod(mb.GetType(), message);
                if (mi != null) Invoke(mb, mi);
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!IsLive(owner.gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, methodName = methodName };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (ReferenceEquals(co.owner, owner) && (methodName == null || co.methodName == methodName)) co.done = true;
            }
        }

        /// <summary>Runs the coroutine to its next wait; a yielded IEnumerator runs nested in it.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitOn = yielded;
                co.waitFrame = frameCount;
                WaitForSeconds wfs = yielded as WaitForSeconds;
                if (wfs != null) co.resumeTime = time + wfs.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            object wait = co.waitOn;
            if (wait is WaitForSeconds) return time >= co.resumeTime;
            Coroutine other = wait as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = wait as AsyncOperation;
            if (op != null) return op.isDone;
            return frameCount > co.waitFrame;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !IsLive(co.owner.gameObject))
                {
                    co.done = true;
                    continue;
                }
                if (Ready(co)) Step(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        internal static bool Busy
        {
            get
            {
                if (pendingSceneLoads.Count > 0) return true;
                foreach (Coroutine co in _coroutines.ToArray())
                {
                    AsyncOperation op = co.waitOn as AsyncOperation;
                    if (!co.done && op != null && !op.isDone) return true;
                }
                return false;
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object[] batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
            allObjects.RemoveAll(g => g.destroyed);
            _behaviours.RemoveAll(b => b.destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (!ReferenceEquals(go, null))
            {
                if (ReferenceEquals(go.transform.parentInternal, null))
                {
                    if (go.scene != null) go.scene.roots.Remove(go);
                }
                else
                {
                    go.transform.Detach();
                }
                DestroyTree(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (!ReferenceEquals(component, null))
            {
                MonoBehaviour mb = component as MonoBehaviour;
                if (!ReferenceEquals(mb, null)) TearDown(mb);
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (!ReferenceEquals(mb, null)) TearDown(mb);
            }
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        static void TearDown(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
            StopCoroutines(mb, null);
            if (mb.awoken) Call(mb, "OnDestroy");
            mb.destroyed = true;
        }

        // ---- Frames ----

        /// <summary>Runs the action as a task on the main-thread scheduler (with its synchronization
        /// context installed), then the queued continuations, then the deferred destroys.</summary>
        internal static void RunOnMain(Action action)
        {
            if (_inMain)
            {
                action();
                return;
            }
            _inMain = true;
            SynchronizationContext outer = SynchronizationContext.Current;
            scheduler.threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                var task = new Task(action);
                task.Start(scheduler);
                scheduler.Drain();
                ProcessDestroys();
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outer);
                _inMain = false;
            }
        }

        internal static void FrameBody(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            Input.BeginFrame();

            foreach (var load in pendingSceneLoads.ToArray())
            {
                pendingSceneLoads.Remove(load);
                LoadScene(load.Key);
                load.Value.done = true;
            }

            RunStarts();
            // Runs once per frame with that frame's variable delta time, unlike Unity, which calls
            // FixedUpdate zero or more times per frame on a fixed timestep.
            RunMessage("FixedUpdate");
            RunMessage("Update");
            RunCoroutines();
            EngineHost.RaiseOnFrame();
        }

        internal static void Reset()
        {
            scheduler.Clear();
            foreach (GameObject go in allObjects.ToArray())
            {
                if (!go.destroyed) DestroyTree(go);
            }
            allObjects.Clear();
            _behaviours.Clear();
            _scenes.Clear();
            _building = null;
            sceneBuilders.Clear();
            pendingSceneLoads.Clear();
            _pendingDestroy.Clear();
            _coroutines.Clear();
            time = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    /// <summary>Runs queued tasks on the thread that drives the frames, one at a time.</summary>
    internal sealed class MainThreadScheduler : TaskScheduler
    {
        readonly ConcurrentQueue<Task> _queue = new ConcurrentQueue<Task>();
        internal int threadId = -1;

        public override int MaximumConcurrencyLevel
        {
            get { return 1; }
        }

        protected override void QueueTask(Task task)
        {
            _queue.Enqueue(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Environment.CurrentManagedThreadId == threadId && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _queue.ToArray();
        }

        internal void Drain()
        {
            Task task;
            while (_queue.TryDequeue(out task)) TryExecuteTask(task);
        }

        internal void Clear()
        {
            Task task;
            while (_queue.TryDequeue(out task))
            {
            }
        }
    }

    /// <summary>Posts into the main-thread queue, as Unity's synchronization context does.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            new Task(() =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }).Start(Engine.scheduler);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == Engine.scheduler.threadId)
            {
                d(state);
                return;
            }
            var task = new Task(() => d(state));
            task.Start(Engine.scheduler);
            task.Wait();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
