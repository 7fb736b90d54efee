// Stand-in for Unity's engine (UnityEngine): Component, Behaviour, MonoBehaviour (coroutines) and the
// yield instructions a coroutine can wait on (WaitForSeconds, WaitUntil, Coroutine, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;

        public GameObject gameObject
        {
            get { return _go; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(_go, null) ? null : _go.transform; }
        }

        public override string name
        {
            get { return _go.name; }
            set { _go.name = value; }
        }

        public Component GetComponent(Type type)
        {
            return _go.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return _go.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return _go.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _go.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (!ReferenceEquals(mb, null) && !destroyed) Engine.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !ReferenceEquals(_go, null) && _go.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by the engine stand-in (never copied by Instantiate).
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableCalled;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo mi = Engine.FindMethod(GetType(), methodName);
            if (mi == null || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, (IEnumerator)mi.Invoke(this, null), methodName);
        }

        /// <summary>Stops the coroutines of this behaviour that were started by this method name.</summary>
        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, null);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Runs as a nested coroutine that waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitOn;
        internal double resumeTime;
        internal int waitFrame;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    /// <summary>An operation that finishes later (scene load, web request). isDone and progress are
    /// virtual so that other stand-ins can derive their operations from it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public virtual bool isDone
        {
            get { return done; }
        }

        public virtual float progress
        {
            // Progress jumps from 0 to 1 when done in this stub, whereas Unity reports
            // intermediate values while the operation runs.
            get { return done ? 1f : 0f; }
        }
    }
}
