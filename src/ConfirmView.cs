/*
 * Drives a modal confirm dialog. Awake caches the title, message, button row and button parts by
 * fixed child paths and registers the view with UIManager. InitializeConfirm fills the text, shows
 * the button set for the ConfirmType, and wires each visible button to the caller's actions or to
 * navigating back. A string or a sprite can replace the yes and no labels. Reset clears the
 * message and the button listeners before the BaseView reset hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using ZALDELIA;
using TMPro;

namespace ZALDELIA
{
    public class ConfirmView : BaseView, IUIHelper
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI messageText;

        public RectTransform nullRow;

        public Button cancelButton;
        public Button noButton;
        public Button yesButton;
        public Button okButton;

        public TextMeshProUGUI noText;
        public Image noImage;

        public TextMeshProUGUI yesText;
        public Image yesImage;

        private HorizontalLayoutGroup _panelGroup;

        /// <summary>
        /// Each Find path must exist under this object; otherwise the GetComponent call on the
        /// missing result throws at startup.
        /// </summary>
        public void Awake()
        {
            titleText = transform.Find("Panel image/Title text").GetComponent<TextMeshProUGUI>();
            messageText = transform.Find("Panel image/Message text").GetComponent<TextMeshProUGUI>();

            nullRow = transform.Find("Panel image/Row null").GetComponent<RectTransform>();
            cancelButton = transform.Find("Panel image/Row null/Cancel button").GetComponent<Button>();
            noButton = transform.Find("Panel image/Row null/No button").GetComponent<Button>();
            yesButton = transform.Find("Panel image/Row null/Yes button").GetComponent<Button>();
            okButton = transform.Find("Panel image/Row null/Ok button").GetComponent<Button>();

            noText = transform.Find("Panel image/Row null/No button/Text").GetComponent<TextMeshProUGUI>();
            noImage = transform.Find("Panel image/Row null/No button/Image").GetComponent<Image>();

            yesText = transform.Find("Panel image/Row null/Yes button/Text").GetComponent<TextMeshProUGUI>();
            yesImage = transform.Find("Panel image/Row null/Yes button/Image").GetComponent<Image>();

            UIManager.I.uiHelpers.Add(this);
        }

        /// <summary>
        /// Sets the button row's height; InitializeConfirm passes UIManager's uiSize here.
        /// </summary>
        public void SetSize(int size)
        {
            nullRow.SetHeight(size);
        }

        /// <summary>
        /// Must follow Awake, since it uses the cached references. message must be non-null because
        /// its Length is read. The actions are invoked with a null argument array.
        /// </summary>
        public void InitializeConfirm(BasePresenter inPresenter,
                                        ConfirmType confirmType,
                                        string title,
                                        string message,
                                        Action<object[]> yesAction = null,
                                        Action<object[]> noAction = null,
                                        object yesOverride = null,
                                        object noOverride = null)
        {
            // Stores the presenter and creates the subscription set that Reset later disposes.
            base.Initialize(inPresenter);

            SetSize(UIManager.I.uiSize);

            // With no yes or no action, that button just navigates back.
            if (yesAction == null)
            {
                yesAction = (passedArgs) => { ViewStackManager.I.NavigateBack(); };
            }
            if (noAction == null)
            {
                noAction = (passedArgs) => { ViewStackManager.I.NavigateBack(); };
            }

            titleText.text = title;

            // Keeps at most the first 2000 characters; a 2500-character message shows characters 0
            // through 1999.
            if(message.Length > 2000) { messageText.text = message.Substring(0, 2000); }
            else { messageText.text = message; }

            // Regenerating the text mesh first lets the immediate layout rebuild size the panel to
            // the new text within this frame.
            messageText.ForceMeshUpdate();

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("Panel image").RectTransform());

            //configure button displays
            if (confirmType == ConfirmType.YesNo)
            {
                cancelButton.gameObject.SetActive(false);
                noButton.gameObject.SetActive(true);
                yesButton.gameObject.SetActive(true);
                okButton.gameObject.SetActive(false);

                noButton.onClick.SetListener(() => { noAction(null); });
                yesButton.onClick.SetListener(() => { yesAction(null); });
            }
            else if (confirmType == ConfirmType.YesNoCancel)
            {
                cancelButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(true);
                yesButton.gameObject.SetActive(true);
                okButton.gameObject.SetActive(false);

                cancelButton.onClick.SetListener(() => { ViewStackManager.I.NavigateBack(); });
                noButton.onClick.SetListener(() => { noAction(null); });
                yesButton.onClick.SetListener(() => { yesAction(null); });
            }
            else if (confirmType == ConfirmType.OkCancel)
            {
                cancelButton.gameObject.SetActive(true);
                noButton.gameObject.SetActive(false);
                yesButton.gameObject.SetActive(false);
                okButton.gameObject.SetActive(true);

                cancelButton.onClick.SetListener(() => { ViewStackManager.I.NavigateBack(); });
                okButton.onClick.SetListener(() => { yesAction(null); });
            }
            else if (confirmType == ConfirmType.Ok)
            {
                cancelButton.gameObject.SetActive(false);
                noButton.gameObject.SetActive(false);
                yesButton.gameObject.SetActive(false);
                okButton.gameObject.SetActive(true);

                okButton.onClick.SetListener(() => { yesAction(null); });
            }

            // A string override sets the yes label and a Sprite swaps the label for an image.
            // Anything else, including null, restores the default "Yes" text.
            if (yesOverride is string)
            {
                yesImage.gameObject.SetActive(false);
                yesText.gameObject.SetActive(true);

                yesText.text = yesOverride as string;
            }
            else if (yesOverride is Sprite)
            {
                yesText.gameObject.SetActive(false);
                yesImage.gameObject.SetActive(true);

                yesImage.sprite = yesOverride as Sprite;
            }
            else
            {
                yesImage.gameObject.SetActive(false);
                yesText.gameObject.SetActive(true);

                yesText.text = "Yes";
            }

            // Applies the same rules to the no button, with "No" as the default.
            if (noOverride is string)
            {
                noImage.gameObject.SetActive(false);
                noText.gameObject.SetActive(true);

                noText.text = noOverride as string;
            }
            else if (noOverride is Sprite)
            {
                noText.gameObject.SetActive(false);
                noImage.gameObject.SetActive(true);

                noImage.sprite = noOverride as Sprite;
            }
            else
            {
                noImage.gameObject.SetActive(false);
                noText.gameObject.SetActive(true);

                noText.text = "No";
            }
        }

        /// <summary>
        /// Removing the listeners means a later dialog does not inherit the earlier callbacks, even
        /// on buttons it leaves hidden.
        /// </summary>
        public override void Reset(bool hide = true)
        {
            messageText.text = string.Empty;

            cancelButton.onClick.RemoveAllListeners();
            noButton.onClick.RemoveAllListeners();
            yesButton.onClick.RemoveAllListeners();
            okButton.onClick.RemoveAllListeners();

            base.Reset(hide);
        }
    }
}
