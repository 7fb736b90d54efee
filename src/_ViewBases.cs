/*
 * Provides the view base classes. BaseView handles presenter binding, showing and hiding through
 * its CanvasGroup, sibling order, a subscription set and an optional first-run help panel.
 * BaseListView builds one placeholder per runtime in a reactive collection and follows its add,
 * remove and reset events to keep the placeholder list and the runtime-to-placeholder map in step.
 * Population runs at once in InitializeListView, or across frames in AsyncPopulate when the
 * waiting overlay is used. Each frame, Update shows expanded placeholders near the viewport, hides
 * those that left it, and rebuilds the layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using System.Linq;

namespace ZALDELIA
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Mask))]
    [RequireComponent(typeof(ScrollRect))]
    public class BaseListView : BaseView
    {
        /// <summary>
        /// Stays false until every runtime present at population time has a placeholder; add events
        /// are ignored while it is false.
        /// </summary>
        public bool Populated { get; protected set; }

        /// <summary>
        /// When set, InitializeListView creates no placeholders and leaves population to
        /// AsyncPopulate.
        /// </summary>
        public bool useWaitingOverlay;
        public GameObject waitingGO;

        /// <summary>
        /// Screen-pixel margins for IsVisibleInScroll. padding is passed to each placeholder, and
        /// maxMilliseconds is AsyncPopulate's time budget per frame.
        /// </summary>
        public float minViewY=-400, maxViewY=400;
        public float padding = 20f;
        public float maxMilliseconds = 16.6f;

        public ReactiveCollection<BaseRuntimeModel> dataSourceRC;

        protected ScrollRect _contentsScrollRect;
        protected RectTransform _contentsNull;
        protected string _entryKey;
        protected object _entryArg;
        protected UnityEngine.Events.UnityAction _entryAction;

        /// <summary>
        /// _placeholders keeps creation order, and _runtimeToPlaceholders finds a runtime's
        /// placeholder for removal. _oldShown holds the transforms that were visible at the last
        /// check, which Update uses to find those that left the view.
        /// </summary>
        protected List<Placeholder> _placeholders;
        protected Dictionary<BaseRuntimeModel, Placeholder> _runtimeToPlaceholders;
        protected List<Transform> _oldShown;

        /// <summary>
        /// Requires a child named "Contents null" that holds the placeholders.
        /// </summary>
        protected void Awake()
        {
            _contentsScrollRect = GetComponent<ScrollRect>();
            _contentsNull = transform.Find("Contents null").GetComponent<RectTransform>();
            _oldShown = new List<Transform>();

            if (useWaitingOverlay && waitingGO == null)
            {
                Debug.LogError("BaseListView is missing waitingGO");
            }
        }

        /// <summary>
        /// rc may be a ReactiveCollection, used directly so its later changes are followed. It may
        /// also be a List, copied into a new ReactiveCollection, so later edits to that List raise
        /// no events here. Anything else logs an error and stops. The scroll view is moved back to
        /// the top before binding.
        /// </summary>
        public void InitializeListView(BasePresenter presenter, object rc, string prefabName, object cardInstanceType = null, UnityEngine.Events.UnityAction onClick = null)
        {
            if (rc == null)
            {
                Debug.LogErrorFormat("BaseView.InitializeListView: dataSource is null for: {0}", gameObject.GetScenePath());
                return;
            }

            Initialize(presenter);
            _contentsScrollRect.normalizedPosition = new Vector2(0f, 1f);
            _contentsScrollRect.velocity = Vector2.zero;

            if (rc is ReactiveCollection<BaseRuntimeModel>)
                dataSourceRC = rc as ReactiveCollection<BaseRuntimeModel>;
            else if (rc is List<BaseRuntimeModel>)
                dataSourceRC = (rc as List<BaseRuntimeModel>).ToReactiveCollection();
            else
                dataSourceRC = null;

            if(dataSourceRC == null)
            {
                Debug.LogErrorFormat("BaseView.InitializeListView: dataSource is invalid type for for: {0}", gameObject.GetScenePath());
                return;
            }

            _entryKey = prefabName;
            _entryArg = cardInstanceType;
            _entryAction = onClick;

            // These go into the set created by Initialize, so Reset disposes them along with the
            // view's other subscriptions.
            _subscriptions.AddRange(new IDisposable[]
            {
                dataSourceRC.ObserveAdd().Subscribe(evt =>
                {
                    // Before population the entry is left to AsyncPopulate, which makes one for
                    // every runtime then in the collection.
                    if (!Populated) { return; }
                    CreateEntryPlaceholder(evt.Value, _entryKey);

                    _contentsScrollRect.normalizedPosition = new Vector2(0f, 1f);
                    _contentsScrollRect.velocity = Vector2.zero;
                }),

                dataSourceRC.ObserveRemove().Subscribe(evt =>
                {
                    // Relies on the removed runtime already having a placeholder, which holds once
                    // population has covered it.
                    Placeholder removed = _runtimeToPlaceholders[evt.Value];
                    removed.ResetSelf();
                    _placeholders.Remove(removed);
                    _runtimeToPlaceholders.Remove(evt.Value);
                }),

                dataSourceRC.ObserveReset().Subscribe(unit =>
                {
                    // A reset event, such as a Clear on the collection, returns every placeholder
                    // and empties all tracking.
                    foreach (Placeholder ph in _placeholders)
                    {
                       ph.ResetSelf();
                    }

                    _placeholders.Clear();
                    _runtimeToPlaceholders.Clear();
                    _oldShown.Clear();
                })
            });

            // Without the overlay, population is synchronous and Populated is set before
            // returning.
            if (!useWaitingOverlay)
            {
                if (_placeholders == null) { _placeholders = new List<Placeholder>(); }
                if (_runtimeToPlaceholders == null) { _runtimeToPlaceholders = new Dictionary<BaseRuntimeModel, Placeholder>(); }

                foreach (BaseRuntimeModel runtime in dataSourceRC)
                {
                    CreateEntryPlaceholder(runtime, _entryKey);
                }

                Populated = true;
            }
        }

        /// <summary>
        /// Runs as a coroutine on this component, so Reset's StopAllCoroutines halts it partway.
        /// </summary>
        public void AsyncPopulate()
        {
            StartCoroutine(CRAsyncPopulate());
        }
        private IEnumerator CRAsyncPopulate()
        {
            if (_placeholders == null) { _placeholders = new List<Placeholder>(); }
            if (_runtimeToPlaceholders == null) { _runtimeToPlaceholders = new Dictionary<BaseRuntimeModel, Placeholder>(); }

            DateTime startPopulate = System.DateTime.Now;

            // The overlay stays on until the loop ends; with an empty collection it turns off
            // again within the same frame.
            if(waitingGO != null) { waitingGO.SetActive(true); }

            foreach (BaseRuntimeModel br in dataSourceRC)
            {
                // Example with maxMilliseconds 16.6 and 5 ms per entry: after the fourth entry 20
                // ms have passed, so the coroutine yields one frame and restarts its clock. An
                // entry is created before each check, so every frame creates at least one.
                CreateEntryPlaceholder(br, _entryKey);

                // Check if we've exceeded our max time
                if ((System.DateTime.Now - startPopulate).TotalMilliseconds > maxMilliseconds)
                {
                    // Yield, and Reset our clock
                    yield return null;

                    startPopulate = System.DateTime.Now;
                }
            }

            if (waitingGO != null) { waitingGO.SetActive(false); }

            Populated = true;
        }

        /// <summary>
        /// Stops a population still running; subscriptions are disposed by base.Reset; _oldShown
        /// is not cleared here.
        /// </summary>
        public override void Reset(bool hide = false)
        {
            StopAllCoroutines();
            Populated = false;

            // The null checks allow Reset to run before any population has created the containers.
            if (_placeholders != null)
            {
                foreach (Placeholder ph in _placeholders)
                {
                    ph.ResetSelf();
                }

                _placeholders.Clear();
            }
            
            if(_runtimeToPlaceholders != null)
            {
                _runtimeToPlaceholders.Clear();
            }

            base.Reset(hide);
        }

        /// <summary>
        /// Registers the placeholder before initializing it. A runtime added twice maps to its
        /// newest placeholder while both stay in _placeholders. Visibility is checked after
        /// Initialize, and visible placeholders join _oldShown so Update can hide them later.
        /// </summary>
        protected void CreateEntryPlaceholder(BaseRuntimeModel runtime, string poolKey)
        {
            Placeholder placeholder = Placeholder.GetPlaceholderInstance();
            _placeholders.Add(placeholder);
            _runtimeToPlaceholders[runtime] = placeholder;
            placeholder.Initialize(_contentsNull.transform, this, PoolManager.I.GetPooler(poolKey), runtime, _entryArg, _entryAction, padding: padding);

            if (IsVisibleInScroll(placeholder.RectTransform()))
            {
                _oldShown.Add(placeholder.RectTransform());
                placeholder.Show();
            }
            else
            {
                placeholder.Hide();
            }
        }

        protected void Update()
        {
            if (!this.CanvasGroup().IsShown()) { return; }

            // Checks every child of the contents each frame, not only placeholders.
            List<Transform> newShown = new List<Transform>();
            foreach (Transform rt in _contentsNull.transform)
            {
                if (IsVisibleInScroll(rt)) { newShown.Add(rt); }
            }

            bool layoutChanged = false;

            // Only expanded placeholders are touched. Show is called on each visible one every
            // frame, so the layout is rebuilt each frame while any of them is in view.
            foreach (Transform rt in newShown)
            {
                Placeholder ph = rt.GetComponent<Placeholder>();
                if (ph == null) { continue; }
                if (!ph.expanded) { continue; }

                ph.Show();
                layoutChanged = true;
            }

            // Hides expanded placeholders that were visible last frame but are not now; Except
            // compares transform references.
            foreach (Transform rt in _oldShown.Where(t => t.GetComponent<Placeholder>() != null).Except(newShown))
            {
                if (!rt.GetComponent<Placeholder>().expanded) { continue; }

                rt.GetComponent<Placeholder>().Hide();
                layoutChanged = true;
            }

            _oldShown = newShown;

            if (layoutChanged)
            { LayoutRebuilder.ForceRebuildLayoutImmediate(_contentsNull); }
        }

        /// <summary>
        /// Example: with a 1080-pixel screen and the default margins of -400 and 400, a screen y
        /// strictly between -400 and 1480 counts as visible, which gives 400 pixels of slack past
        /// each edge.
        /// </summary>
        protected bool IsVisibleInScroll(Transform child)
        {
            float y = RectTransformUtility.WorldToScreenPoint(null, child.transform.position).y;
            return y > minViewY && y < Screen.height + maxViewY;
        }
    }

    /// <summary>
    /// Base for presenter-bound UI views; the shown code toggles it through its CanvasGroup and
    /// orders it by sibling index.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class BaseView : MonoBehaviour
    {
        public BasePresenter presenter;

        public bool dontDisplayHelpAutomatically = false;
        /// <summary>
        /// Created in Initialize and disposed in Reset, so Reset must follow a successful
        /// Initialize.
        /// </summary>
        protected CompositeDisposable _subscriptions;

        public HelpView BaseHelpView { get; set; }
        public bool DidShowHelpOnPresent { protected set; get; }

        /* Receive Message from Presenter */
        public virtual void Initialize(BasePresenter inPresenter)
        {
            // Unity's bool check is false for a destroyed presenter as well as for null; in that
            // case nothing is set up, including _subscriptions.
            if (!inPresenter)
            {
                Debug.LogErrorFormat("BaseView.Initialize: inPresenter is null for: {0}", gameObject.GetScenePath());
                return;
            }

            presenter = inPresenter;
            _subscriptions = new CompositeDisposable();

            // Any HelpView among the children starts hidden until ShowHelpIfFirstRun presents it.
            BaseHelpView = GetComponentInChildren<HelpView>();
            if (BaseHelpView != null) { BaseHelpView.CanvasGroup().TurnOff(); }
        }

        public virtual void Present()
        {
            this.CanvasGroup().TurnOn();
            // The last sibling renders above the other siblings under the same parent.
            this.transform.SetAsLastSibling();

            if (!dontDisplayHelpAutomatically) ShowHelpIfFirstRun();
            else DidShowHelpOnPresent = false;
        }

        public virtual void Refresh() { Debug.LogWarning(string.Format("BaseView.Refresh not yet implemented for {0}", GetType())); }

        public virtual void Reset(bool hide = true)
        {
            _subscriptions.Dispose();

            if (hide)
            {
                // Moving to the first sibling places the hidden view beneath its siblings.
                this.transform.SetAsFirstSibling();
                this.CanvasGroup().TurnOff();
            }
        }

        /// <summary>
        /// Presents the help only when the child HelpView reports that it needs a first run, and
        /// records in DidShowHelpOnPresent whether it did.
        /// </summary>
        public void ShowHelpIfFirstRun()
        {
            if (BaseHelpView != null && BaseHelpView.NeedsFirstRun())
            {
                BaseHelpView.Present();
                DidShowHelpOnPresent = true;
            }
            else
            { DidShowHelpOnPresent = false; }
        }
    }
}
