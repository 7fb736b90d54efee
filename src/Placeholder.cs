/*
 * Pooled layout slot in a list that reserves an item's height and creates the real BaseInstance
 * only when shown. Initialize parents the slot, stores the pooler, argument and callback for
 * later, and takes its height from the pooler prefab's LayoutElement plus padding. Show pops an
 * instance from that pooler by key, parents and initializes it, while Hide and ResetInstance hand
 * it back. Collapse shrinks the slot to zero and deactivates it, and Expand restores it.
 * Initialize and Collapse record which layout components were enabled so Expand can switch them
 * back on, and ResetSelf returns the slot to the "Placeholder" pool.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ZALDELIA
{
    [RequireComponent(typeof(ContentSizeFitter))]
    [RequireComponent(typeof(HorizontalLayoutGroup))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(LayoutElement))]
    public class Placeholder : MonoBehaviour
    {
        public object instanceArg;
        public UnityAction instanceAction;
        public Pooler instancePooler;
        public BaseRuntimeModel runtime;

        public bool isHeader;
        public bool isExpanded;
        public bool isSpacer;

        public BaseView parentView;
        public BaseInstance assignedInstance;
        /// <summary>
        /// Height applied by Expand and ResetSelf; for example, a prefab minHeight of 40 with
        /// padding 8 gives 48.
        /// </summary>
        public float _showingHeight;

        public bool useVariableSize;
        public bool showing;
        public bool expanded;

        /// <summary>
        /// These snapshot flags are written in Initialize and Collapse and read only by Expand.
        /// </summary>
        bool _layoutElementEnabled;
        bool _contentFitterEnabled;
        bool _layoutGroupEnabled;

        public static Placeholder GetPlaceholderInstance()
        {

            var placeholder = PoolManager.I.GetPooler("Placeholder").Pop<Placeholder>();
            placeholder.CanvasGroup().TurnOn();
            return placeholder;
        }

        public void Initialize(Transform parent, BaseView parentView, Pooler pooler, BaseRuntimeModel runtime, object arg, UnityAction action, bool useVariableSize = false, float padding = 0f)
        {
            // Passing false keeps the slot's local layout values instead of preserving its world
            // position.
            this.RectTransform().SetParent(parent, false);
            showing = false;
            expanded = true;
            isSpacer = false;
            this.parentView = parentView;
            this.instanceArg = arg;
            this.instanceAction = action;
            this.instancePooler = pooler;
            this.runtime = runtime;
            // instancePooler must be set, because its prefab's height is read here.
            _showingHeight = instancePooler.prefab.LayoutElement().minHeight + padding;
            this.useVariableSize = useVariableSize;

            // The snapshot is taken before the fitter or layout element is switched on below, so
            // it records the states the pooled object arrived with.
            _layoutElementEnabled = this.LayoutElement() != null && this.LayoutElement().enabled;
            _contentFitterEnabled = GetComponent<ContentSizeFitter>() != null && GetComponent<ContentSizeFitter>().enabled;
            _layoutGroupEnabled = GetComponent<HorizontalLayoutGroup>() != null && GetComponent<HorizontalLayoutGroup>().enabled;

            if (this.useVariableSize)
            {
                this.ContentSizeFitter().enabled = true;
            }
            else
            {
                this.LayoutElement().enabled = true;
            }
        }

        public void ResetSelf()
        {
            // Child instances go back to their pools first, then the slot itself returns to the
            // same "Placeholder" pool that GetPlaceholderInstance pops from.
            ResetInstance();
            SetActive();
            showing = false;
            isHeader = false;
            parentView = null;
            instanceArg = null;
            instanceAction = null;
            instancePooler = null;
            this.ContentSizeFitter().enabled = false;
            this.LayoutElement().enabled = true;
            // Restoring full height means a slot collapsed to 0 comes out of the pool at its
            // showing height.
            this.LayoutElement().SetHeight(_showingHeight);
            PoolManager.I.GetPooler("Placeholder").Add(gameObject);
        }

        public void ResetInstance()
        {
            showing = false;
            this.CanvasGroup().alpha = 1f;

            if (assignedInstance)
            {
                // The instance's fields are cleared here, and its Return clears them again through
                // Reset.
                assignedInstance.parentView = null;
                assignedInstance.arg = null;
                assignedInstance.action = null;
                assignedInstance.Return();
                assignedInstance = null;
            }
            // Any other child carrying a BaseInstance is returned to its pool, and any child
            // without one is destroyed, leaving the slot empty.
            if(transform.childCount > 0)
            {
                foreach(Transform t in transform)
                {
                    var instance = t.GetComponent<BaseInstance>();
                    if (instance)
                    {
                        instance.parentView = null;
                        instance.arg = null;
                        instance.action = null;
                        instance.Return();
                    }
                    else
                    {
                        Debug.LogWarning("I am destroying a direct child of a placeholder that is not an instance. For shame.");
                        Destroy(t.gameObject);
                    }
                }
            }
        }
        
        public void Hide()
        {
            showing = false;
            // The empty catch swallows any exception from these steps, so Hide never throws to its
            // caller.
            try
            {
                this.ContentSizeFitter().enabled = false;
                this.LayoutElement().enabled = true;
                if (assignedInstance)
                {
                    assignedInstance.CanvasGroup().TurnOff();
                }
                ResetInstance();
            }
            catch
            {
            }
        }

        public void SetInactive()
        {
            this.CanvasGroup().interactable = false;
            this.CanvasGroup().alpha = 0.5f;
        }

        public void Collapse()
        {
            // The snapshot is refreshed before the height is zeroed, so Expand brings back
            // whichever layout components were on at the moment of collapse.
            _layoutElementEnabled = this.LayoutElement() != null && this.LayoutElement().enabled;
            _contentFitterEnabled = GetComponent<ContentSizeFitter>() != null && GetComponent<ContentSizeFitter>().enabled;
            _layoutGroupEnabled = GetComponent<HorizontalLayoutGroup>() != null && GetComponent<HorizontalLayoutGroup>().enabled;
            expanded = false;
            this.LayoutElement().SetHeight(0);
            ResetInstance();
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Spacers never receive an instance; they only log the pooler key when one is set.
            if(isSpacer)
            {
                if(this.instancePooler != null)
                {
                    Debug.LogFormat("SPACER: "+this.instancePooler.key);
                }

                return;
            }
            // Unity object truthiness also treats a destroyed pooler as missing.
            if(!instancePooler)
            {
                Debug.LogFormat("No pooler");
                return;
            }
            // This guard makes repeated Show calls pop only one instance until Hide or
            // ResetInstance clears showing.
            if (showing) return;
            showing = true;
            Expand();

            // With variable size the content fitter sizes the slot from its child; otherwise the
            // LayoutElement's fixed height applies.
            if (useVariableSize)
            {
                this.ContentSizeFitter().enabled = true;
                this.LayoutElement().enabled = false;
            }
            else
            {
                this.LayoutElement().enabled = true;
                this.ContentSizeFitter().enabled = false;
            }
            
            assignedInstance = BaseInstance.GetInstance(instancePooler.key);
            assignedInstance.parentPlaceHolder = this;

            assignedInstance.RectTransform().SetParent(transform, false);
            assignedInstance.CanvasGroup().TurnOn();
            assignedInstance.RectTransform().SetSize(Vector2.zero);
            // A zero sizeDelta makes the instance's rect match its anchor area inside the slot.
            assignedInstance.RectTransform().sizeDelta = Vector2.zero;
            
            // Initialize runs last, after parenting and sizing, with the argument and callback
            // stored by Placeholder.Initialize.
            assignedInstance.Initialize(parentView, runtime, instanceArg, instanceAction);
        }

        public void SetActive()
        {
            this.CanvasGroup().interactable = true;
            this.CanvasGroup().alpha = 1f;
        }

        public void Expand()
        {
            // The GameObject is reactivated first, since Collapse deactivates it.
            gameObject.SetActive(true);

            if (_layoutElementEnabled)
            {
                this.LayoutElement().enabled = true;
            }
            if (_contentFitterEnabled)
            {
                GetComponent<ContentSizeFitter>().enabled = true;
            }
            if (_layoutGroupEnabled)
            {
                GetComponent<HorizontalLayoutGroup>().enabled = true;
            }

            expanded = true;
            this.LayoutElement().SetHeight(_showingHeight);
        }
    }
}
