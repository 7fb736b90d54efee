// Stand-in for Unity's engine (UnityEngine.Events): UnityAction delegates and UnityEvent with runtime
// listeners. Instantiate gives each copy its own event holding the prefab's listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> m_Listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal UnityEventBase CloneWithListeners()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.m_Listeners = new List<Delegate>(m_Listeners);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in m_Listeners.ToArray()) ((UnityAction)d)();
        }
    }

    /// <summary>
    /// This one-argument event has no RemoveListener in this stub, unlike Unity's
    /// UnityEvent&lt;T0&gt;, which provides one.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            m_Listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in m_Listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
