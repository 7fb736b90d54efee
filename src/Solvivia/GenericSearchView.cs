/*
 * Hosts a searchable card list. Awake wires back and menu navigation plus a collapse-all button,
 * and hides the search field, which stays inactive until something else shows it. SearchFilter
 * runs on every edit of that field and expands or collapses the Placeholder items under the scroll
 * content.
 */
namespace ZALDELIA.Solvivia
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class GenericSearchView : BaseView
    {
        [HideInInspector] public Image headerImage;
        [HideInInspector] public TextMeshProUGUI messageText;
        [HideInInspector] public TMP_InputField searchInput;
        [HideInInspector] public Button collapseButton;
        [HideInInspector] public ScrollRect scrollRect;
        [HideInInspector] public RectTransform contentNull;
        [HideInInspector] public Button backButton;
        [HideInInspector] public Button menuButton;

        public GenericSearchView() : base()
        {
        }

        public void Awake()
        {
            headerImage= transform.Find("Header image").GetComponent<Image>();
            messageText = transform.Find("Layout/Message").GetComponent<TextMeshProUGUI>();
            searchInput = transform.Find("Layout/Search input").GetComponent<TMP_InputField>();
            collapseButton = transform.Find("Layout/Collapse button").GetComponent<Button>();
            scrollRect = transform.Find("Layout/ScrollRect null").GetComponent<ScrollRect>();
            contentNull = transform.Find("Layout/ScrollRect null/Contents null").GetComponent<RectTransform>();
           backButton = transform.Find("Back button").GetComponent<Button>();
            menuButton = transform.Find("Menu button").GetComponent<Button>();

            backButton.onClick.SetListener(() => {
                ViewStackManager.I.NavigateBack();
            });
            menuButton.onClick.SetListener(() => {
                GeneralPresenter.I.PresentGenericSearchScreenMenu();
            });

            searchInput.gameObject.SetActive(false);
            searchInput.onValueChanged.AddListener(SearchFilter);
            collapseButton.onClick.SetListener(() => {
                GeneralPresenter.I.genericSearchListView.CollapseHeaders();
            });
        }

        /// <summary>
        /// Example: typing "Ab" gives "ab". An item whose FilterName contains "ab" is expanded and
        /// every other card item is collapsed, while clearing the field expands all items again.
        /// </summary>
        private void SearchFilter(string value)
        {
            string lowerValue = value.ToLower();

            // Each change jumps the list back to the top (y = 1 is the top edge) and stops any
            // scroll momentum, so results are read from the start.
            scrollRect.normalizedPosition = new Vector2(0f, 1f);
            scrollRect.velocity = Vector2.zero;
            foreach (var item in contentNull.GetComponentsInChildren<Placeholder>())
            {
                var targetItem = (CardBaseRuntimeModel)item.runtime;
                if (string.IsNullOrEmpty(lowerValue))
                {
                    item.Expand();
                }
                else if(targetItem != null)
                {
                    // With a non-empty query, items whose runtime is null keep their current
                    // state. The match is a plain substring test against the lowercased query.
                    if (targetItem.FilterName.Contains(lowerValue))
                    {
                        item.Expand();
                    }
                    else
                    {
                        item.Collapse();
                    }
                }
            }
        }
    }
}
