/*
 * Back-navigation stack of views, where each entry holds a type id, a presenter, show and hide
 * callbacks and a flag to ignore back. Views push themselves through AddToViewStackAndShow.
 * NavigateBack calls the top entry's hide callback, pops it, and calls the show callback of the
 * entry now on top. Update maps Escape to NavigateBack unless the stack is empty, the top entry
 * ignores back, or its type id is 0. Initialize creates the stack and must run before any push or
 * key press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALDELIA
{
    public class ViewStackManager : MonoBehaviour
    {
        static ViewStackManager _instance = null;
        public static ViewStackManager I { get { return _instance; } }

        public Stack<ViewStackData> ViewStack;
        public HelpView CurrentHelpView;
        /// <summary>
        /// Holds the entry hidden by the most recent back step.
        /// </summary>
        private ViewStackData _lastView;

        public void Awake()
        {
            // Only the first manager becomes I; AddToViewStackAndShow on any instance pushes onto
            // I's stack.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public void Initialize()
        {
            ViewStack = new Stack<ViewStackData>();
        }

        private void Update()
        {
            //monitor escape key
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (ViewStack.Count == 0)
                {
                    return;
                }
                var current = ViewStack.Peek();

                //dont navigate back if this view doesnt support that
                if (current.ignoreBackCommand)
                {
                    return;
                }

                //close app if this was the start screen
                if (current.typeId == 0)
                {
                    Debug.LogWarning("Should implelemt quit program functionality");
                }

                //else show previous view
                else if (current.hideAction != null)
                {
                    NavigateBack();
                }
                else
                {
                    NavigateBack();
                }
            }
        }

        /// <summary>
        /// Pushes onto the singleton's stack rather than this instance's. With showNow left true,
        /// onShow must not be null.
        /// </summary>
        public void AddToViewStackAndShow(int viewType, BasePresenter presenter, Action<object[]> onShow, Action<object[]> onHide, bool inIgnoreBackCommand = false, bool showNow = true)
        {
            // The entry is pushed before onShow runs, so the view is already on top when its
            // callback fires.
            I.ViewStack.Push(new ViewStackData(viewType, presenter, onShow, onHide, inIgnoreBackCommand));
            if (showNow)
            {
                onShow(null);
            }
        }
        public void RemoveLastViewFromStack()
        {
            if (ViewStack.Count > 0)
            {
                ViewStack.Pop();
            }
        }

        public void NavigateBack( bool handleConfirmClose = false  )
        {
            // An open help view blocks back navigation entirely.
            if( CurrentHelpView != null)
            {
                return;
            }
            if(ViewStack.Count <= 0)
            {
                return;
            }
            // Hiding happens before the pop, and an entry without a hide callback is still popped,
            // so navigation continues with only a warning.
            ProcessCurrentViewHide(handleConfirmClose);
            ProcessPreviousViewShow(handleConfirmClose);
        }
        
        private void ProcessCurrentViewHide(bool handleConfirmClose)
        {
            _lastView = ViewStack.Peek();
            if (_lastView.hideAction != null )
            {
                _lastView.hideAction(null);
            }
            else
            {
                Debug.LogWarning("NavigateBack not handled yet for " + _lastView.typeId);
            }
        }

        private void ProcessPreviousViewShow(bool handleConfirmClose)
        {

            //get previous View from Stack
            if (ViewStack.Count > 0)
            {
                // For example, with stack [Home, List, Detail], Detail is hidden and popped, then
                // List's show callback runs and Home stays beneath it.
                ViewStack.Pop();
            }
            // Popping the last entry leaves nothing to show.
            if (ViewStack.Count <= 0)
            {
                return;
            }

            var viewData = ViewStack.Peek();

            if (viewData.showAction != null)
            {
                viewData.showAction(null);
            }
            else
            {
                return; 
            }
        }
    }

    public class ViewStackData
    {
        public int typeId;
        public Action<object[]> showAction;
        public Action<object[]> hideAction;
        public BasePresenter presenter;
        /// <summary>
        /// This flag only stops the Escape key; a direct NavigateBack call still pops the entry.
        /// </summary>
        public bool ignoreBackCommand;

        public ViewStackData( int inTypeId, BasePresenter inPresenter, Action<object[]> inShowAction, Action<object[]> inHideAction, bool inIgnoreBackCommand)
        {
            typeId = inTypeId;
            presenter = inPresenter;
            showAction = inShowAction;
            hideAction = inHideAction;
            ignoreBackCommand = inIgnoreBackCommand;
        }
    }
}
