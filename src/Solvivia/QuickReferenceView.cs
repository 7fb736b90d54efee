/*
 * Shows a rules quick reference read from a local file, with buttons to open the rulebook PDF
 * outside the app, go back in the view stack, or open this screen's menu. Each Present rereads the
 * text, rebuilds the layout and resets scrolling.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZALDELIA.Solvivia
{
    public class QuickReferenceView : BaseView
    {
        public Button pdfButton;
        public ScrollRect scrollRect;
        public TextMeshProUGUI quickReferenceText;
        public Button menuButton;
        public Button backButton;

        public void Awake()
        {
            pdfButton = transform.Find("PDF button").GetComponent<Button>();
            scrollRect = transform.Find("Panel image/ScrollRect").GetComponent<ScrollRect>();
            quickReferenceText = transform.Find("Panel image/ScrollRect/Contents/Quick reference text").GetComponent<TextMeshProUGUI>();
            menuButton = transform.Find("Menu button").GetComponent<Button>();
            backButton = transform.Find("Back button").GetComponent<Button>();

            pdfButton.onClick.SetListener(() =>
            {
                Application.OpenURL("https://files.example/rules/Rulebook.pdf");
            });

            backButton.onClick.SetListener(() => 
            {
                ViewStackManager.I.NavigateBack();
            });
            menuButton.onClick.SetListener(() => 
            {
                GeneralPresenter.I.PresentQuickReferenceScreenMenu();
            });
        }

        public override void Present()
        {
            base.Present();

            // Get the quick reference doc from the local data
            string path = Path.Combine(Application.persistentDataPath, "qr");
            // The text is reread on every Present, so a file downloaded since the last visit is
            // picked up. Inline icon markup is expanded by ProcessInlineIcons.
            if(File.Exists(path))
            {
                quickReferenceText.text = File.ReadAllText(path).ProcessInlineIcons();
            }
            else
            {
                quickReferenceText.text = "Couldn't find reference data. Try downloading data again on main screen.";
            }
            // The mesh and layout are rebuilt immediately so the content's size matches the new
            // text before the scroll position is reset.
            quickReferenceText.ForceMeshUpdate();
            LayoutRebuilder.ForceRebuildLayoutImmediate(quickReferenceText.transform.parent.RectTransform());
            // Velocity is zeroed to stop leftover scrolling inertia, and the content's anchored
            // position is then set to zero as well.
            scrollRect.normalizedPosition = new Vector2(0.0f, 0.0f);
            scrollRect.velocity = Vector2.zero;
            quickReferenceText.transform.parent.RectTransform().anchoredPosition = Vector2.zero;
        }
    }
}
