/*
 * Pooled UI element that remembers the view, runtime model, argument and callback it was shown
 * with, plus the subscriptions to dispose when it is handed back. GetInstance pops an instance
 * from the pooler registered under a key and records that pooler on it, so Return can put it back
 * there. Initialize fills the fields and creates a fresh CompositeDisposable. Reset disposes it,
 * so Initialize must run before Reset or Return.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;

namespace ZALDELIA
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(LayoutElement))]
    public class BaseInstance : MonoBehaviour
    {
        public BaseView parentView;
        public BaseRuntimeModel runtime;
        public Placeholder parentPlaceHolder;
        public object arg;
        public UnityAction action;
        public Pooler pooler;
        public CompositeDisposable subscriptions;

        public virtual void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action)
        {
            this.parentView = parentView;
            this.runtime = runtime;
            this.arg = arg;
            this.action = action;
            subscriptions = new CompositeDisposable();
        }

        public virtual void Refresh()
        {
            Debug.LogWarning(string.Format("BaseInstance.Refresh not yet implemented for {0}", GetType()));
        }

        public virtual void Reset()
        {
            parentView = null;
            arg = null;
            action = null;
            subscriptions.Dispose();
        }

        public static BaseInstance GetInstance(string poolerKey )
        {
            Pooler pooler = PoolManager.I.GetPooler(poolerKey);
            // Pop<BaseInstance> reads the component from the popped GameObject, and Pop itself
            // already sets the pooler field, so the assignment below repeats it.
            var instance = pooler.Pop<BaseInstance>();
            instance.pooler = pooler;
            return instance;
        }


        public void Return()
        {
            if (pooler == null)
            {
                Debug.LogWarning(string.Format("BaseInstance.pooler is null for {0}. Maybe you spawned this instance using Pooler.Pop<>() instead of BaseInstance.GetInstance()", name));
            }
            else
            {
                pooler.Add(this);
            }
            // Reset runs whether or not a pooler was found, so the fields are cleared even when
            // the object goes back to no pool.
            Reset();
        }
        
    }
}
