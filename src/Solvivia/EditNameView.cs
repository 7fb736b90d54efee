/*
 * Lets the user rename the current group. Present copies the group's displayName into the input
 * field. OK, from the button or the Enter key, writes a changed, non-empty value back to the group
 * data, saves it locally and to the database, and refreshes the group views; Cancel only pops the
 * view stack.
 */
namespace ZALDELIA.Solvivia
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class EditNameView : BaseView
    {
        [HideInInspector] public TMP_InputField displayNameInputField;
        [HideInInspector] public Button cancelButton;
        [HideInInspector] public Button okButton;

        /// <summary>
        /// Holds the text read from the input field on the last OK press.
        /// </summary>
        private string _editValue;

        public EditNameView() : base()
        {
        }

        public void Awake()
        {
            displayNameInputField = transform.Find("Panel image/Display name inputField").GetComponent<TMP_InputField>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();

            cancelButton.onClick.SetListener(() => {
                ViewStackManager.I.NavigateBack();
            });
            okButton.onClick.SetListener(() => {
                ProcessEditName();
            });
        }

        public override void Present()
        {
            base.Present();

            displayNameInputField.text = AppManager.CurrentGroup.GroupData.displayName; 
        }

        private void Update()
        {
            // Enter counts only while this edit-name view is on top of the view stack, so a key
            // press does nothing when another view covers it or the stack is empty.
            if ((ViewStackManager.I != null) &&
                (ViewStackManager.I.ViewStack != null) &&
                (ViewStackManager.I.ViewStack.Count > 0) &&
                (ViewStackManager.I.ViewStack.Peek() != null) &&
                (ViewStackManager.I.ViewStack.Peek().typeId == AppManager.ViewTypeEditName))
            {
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter) )
                {
                    okButton.onClick.Invoke();
                }
            }
        }

        private void ProcessEditName()
        {
            _editValue = displayNameInputField.text;
            // An empty name is ignored and the view stays open.
            if( string.IsNullOrEmpty(_editValue) )
            {
                return;
            }
            // Navigating back before the comparison means an unchanged name just closes the view,
            // with no save and no refresh.
            ViewStackManager.I.NavigateBack();
            if( _editValue == AppManager.CurrentGroup.GroupData.displayName )
            {
                return;
            }
            AppManager.CurrentGroup.GroupData.displayName = _editValue;
            AppManager.CurrentGroup.GroupData.SaveToDB();
            ContentManager.I.SavePlayerData();
            PlayPresenter.I.groupView.Refresh();
            AppManager.CurrentGroup.GroupInstance.Refresh();
        }
    }
}
