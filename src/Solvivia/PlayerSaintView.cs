/*
 * Shows the current player saint: name, profession, card art and four attribute stats, with an
 * edit button only for a saint the player owns. Awake finds every child control by hierarchy path,
 * overwriting any assigned references, and wires the buttons to the navigation presenters. Present
 * reads the saint's card id from AppManager, gets its JSON and runtime models from ContentManager,
 * and fills the UI from them. SelectCardForAdd gives the saint a copy of AppManager.CurrentCard
 * under a new GUID, saves it locally and to the database, and refreshes the edited card and the
 * visible card list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.IO;

namespace ZALDELIA.Solvivia
{
    public class PlayerSaintView : BaseView
    {
        /// <summary>
        /// Die face sprites for values one to six, chosen in ProcessStat by the digit found in a
        /// stat string.
        /// </summary>
        public Sprite s1;
        public Sprite s2;
        public Sprite s3;
        public Sprite s4;
        public Sprite s5;
        public Sprite s6;

        public TextMeshProUGUI saintNameText;
        public TextMeshProUGUI saintProfessionText;
        public Button editCardsButton;

        public Image saintImage;
        /// <summary>
        /// Holds the sprite built on the last Present, so that it and its texture can be destroyed
        /// before a new one replaces it.
        /// </summary>
        private Sprite _saintSprite;

        // Top stat
        public Image statUImage;
        public TextMeshProUGUI statUNameText;
        public Image statUDiceImage;

        // Left stat
        public Image statLImage;
        public TextMeshProUGUI statLNameText;
        public Image statLDiceImage;

        // Right stat
        public Image statRImage;
        public TextMeshProUGUI statRNameText;
        public Image statRDiceImage;

        // Bottom stat
        public Image statBImage;
        public TextMeshProUGUI statBNameText;
        public Image statBDiceImage;

        public ScrollRect cardsScrollRect;
        public RectTransform cardsContentNull;

        public Button backButton;
        public Button cardGalleryButton;
        public Button menuButton;

        /// <summary>
        /// These are static, so every instance shares them and they outlive a single Present.
        /// SelectCardForAdd expects EditingCardInstance to be set before it runs.
        /// </summary>
        public static CardInstance EditingCardInstance;
        public static CardBaseRuntimeModel SwappingCard = null;
        public static CardInstance SwappingCardInstance;

        /// <summary>
        /// Hex color strings, a bright and a dark one per attribute, converted with HexToColor in
        /// ProcessStat: the bright one tints the stat background and the dark one tints the die
        /// image.
        /// </summary>
        string _bodyBright = "08B87AFF";
        string _bodyDark = "006B13FF";
        string _soulBright = "527FA9FF";
        string _soulDark = "334F71FF";
        string _mindBright = "9E699FFF";
        string _mindDark = "412448FF";
        string _rageBright = "C94646FF";
        string _rageDark = "C71A03FF";

        public void Awake()
        {
            // transform.Find returns null when a path does not match, so renaming or moving any
            // child in the hierarchy makes the GetComponent call throw here.
            saintNameText = transform.Find("Saint name text").GetComponent<TextMeshProUGUI>();
            saintProfessionText = transform.Find("Saint profession text").GetComponent<TextMeshProUGUI>();
            editCardsButton = transform.Find("Edit cards button").GetComponent<Button>();

            saintImage = transform.Find("Saint info image/Saint image/Image").GetComponent<Image>();

            statUImage = transform.Find("Saint info image/Stat upper image").GetComponent<Image>();
            statUNameText = transform.Find("Saint info image/Stat upper image/Attribute name text").GetComponent<TextMeshProUGUI>();
            statUDiceImage = transform.Find("Saint info image/Stat upper image/Die face image/Die image").GetComponent<Image>();

            statLImage = transform.Find("Saint info image/Stat left image").GetComponent<Image>();
            statLNameText = transform.Find("Saint info image/Stat left image/Attribute name text").GetComponent<TextMeshProUGUI>();
            statLDiceImage = transform.Find("Saint info image/Stat left image/Die face image/Die image").GetComponent<Image>();

            statRImage = transform.Find("Saint info image/Stat right image").GetComponent<Image>();
            statRNameText = transform.Find("Saint info image/Stat right image/Attribute name text").GetComponent<TextMeshProUGUI>();
            statRDiceImage = transform.Find("Saint info image/Stat right image/Die face image/Die image").GetComponent<Image>();

            statBImage = transform.Find("Saint info image/Stat lower image").GetComponent<Image>();
            statBNameText = transform.Find("Saint info image/Stat lower image/Attribute name text").GetComponent<TextMeshProUGUI>();
            statBDiceImage = transform.Find("Saint info image/Stat lower image/Die face image/Die image").GetComponent<Image>();

            cardsScrollRect = transform.Find("Cards null").GetComponent<ScrollRect>();
            cardsContentNull = transform.Find("Cards null/Contents null").GetComponent<RectTransform>();

            backButton = transform.Find("Back button").GetComponent<Button>();
            cardGalleryButton = transform.Find("Gallery button").GetComponent<Button>();
            menuButton = transform.Find("Menu button").GetComponent<Button>();
            
            backButton.onClick.SetListener(() => { ViewStackManager.I.NavigateBack(); });
            cardGalleryButton.onClick.SetListener(() => GeneralPresenter.I.PresentCardGallery());
            menuButton.onClick.SetListener(() => GeneralPresenter.I.PresentPlayerSaintMenu());
            editCardsButton.onClick.SetListener(() => PlayPresenter.I.PresentCardListForEdit());
        }

        public override void Present()
        {
            base.Present();

            // The edit button is shown only for a saint that belongs to the player.
            if (!AppManager.CurrentPlayerSaint.BelongsToMe)
            {
                editCardsButton.gameObject.SetActive(false);
            }
            else
            {
                editCardsButton.gameObject.SetActive(true);
            }

            // Set saint name
            saintNameText.text = AppManager.CurrentPlayerSaint.PlayerSaintData.displayName;
            
            if (ContentManager.I.cardSaintIdToJsonModels.ContainsKey(AppManager.CurrentPlayerSaint.PlayerSaintData.saintCardId))
            {
                // Set base saint card id
                CardSaintJsonModel saintJsonModel = ContentManager.I.cardSaintIdToJsonModels[AppManager.CurrentPlayerSaint.PlayerSaintData.saintCardId];
                
                // Set saint profession
                saintProfessionText.text = saintJsonModel.concept;

                // Lets get the runtime model
                CardSaintRuntimeModel csrm  = (CardSaintRuntimeModel)ContentManager.I.cardSaints.First((BaseRuntimeModel brm) => 
                { 
                    // Matches only CardSaintRuntimeModel entries whose BaseID equals the saint
                    // card id. First throws InvalidOperationException when none match, even though
                    // the JSON model lookup above succeeded.
                    if(brm is CardSaintRuntimeModel)
                    {
                        CardSaintRuntimeModel crm = (CardSaintRuntimeModel)brm;
                        if(crm.BaseID == AppManager.CurrentPlayerSaint.PlayerSaintData.saintCardId)
                        {
                            return true;
                        }
                    }
                    return false;
                });

                // Set background image; the one made on the last Present is released first.
                if (_saintSprite != null) { Destroy(_saintSprite.texture); Destroy(_saintSprite); }
                // The 512 by 717 size is provisional, because LoadImage resizes the texture to the
                // decoded image. The sprite rect stays 512 by 717 with its pivot at top centre.
                // ReadAllBytes throws if the back image file is missing.
                Texture2D tex = new Texture2D(512, 717);
                tex.LoadImage(File.ReadAllBytes(csrm.BackImageFilePath));
                saintImage.sprite = _saintSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, 512f, 717f), new Vector2(0.5f, 1));

                // The listener captures csrm, so tapping the art opens the examine screen for the
                // saint shown on this Present.
                saintImage.Button().onClick.SetListener(() =>
                {
                    AppManager.CurrentCard = csrm;
                    GeneralPresenter.I.PresentCardExamine();
                });

                // Each stat string is scanned for an attribute word and a die digit.
                ProcessStat(saintJsonModel.top, statUNameText, statUImage, statUDiceImage);
                ProcessStat(saintJsonModel.left, statLNameText, statLImage, statLDiceImage);
                ProcessStat(saintJsonModel.right, statRNameText, statRImage, statRDiceImage);
                ProcessStat(saintJsonModel.bottom, statBNameText, statBImage, statBDiceImage);
            }
            else
            {
                // The name was already set above, so this shows the display name with an ERROR
                // prefix. Profession, art and stats keep whatever the previous Present left.
                saintNameText.text = $"ERROR {saintNameText.text}";
            }
        }

        private void ProcessStat(string value, TextMeshProUGUI labelText, Image bgImage, Image diceImage)
        {
            // Every check is an independent if, so when several match the last one wins: attribute
            // order is mind, body, soul, rage, and digits run 1 to 6. For example, "Body 3 or 5"
            // gives BODY with face s5. Words match regardless of case. With no word or no digit,
            // the label, colors or sprite keep earlier values, and a null value throws.
            if (value.ToLower().Contains("mind"))
            {
                labelText.text = "MIND:";
                bgImage.color = _mindBright.HexToColor();
                diceImage.color = _mindDark.HexToColor();
            }
            if (value.ToLower().Contains("body"))
            {
                labelText.text = "BODY:";
                bgImage.color = _bodyBright.HexToColor();
                diceImage.color = _bodyDark.HexToColor();
            }
            if (value.ToLower().Contains("soul"))
            {
                labelText.text = "SOUL:";
                bgImage.color = _soulBright.HexToColor();
                diceImage.color = _soulDark.HexToColor();
            }
            if (value.ToLower().Contains("rage"))
            {
                labelText.text = "RAGE:";
                bgImage.color = _rageBright.HexToColor();
                diceImage.color = _rageDark.HexToColor();
            }
            if (value.Contains("1"))
            {
                diceImage.sprite = s1;
            }
            if (value.Contains("2"))
            {
                diceImage.sprite = s2;
            }
            if (value.Contains("3"))
            {
                diceImage.sprite = s3;
            }
            if (value.Contains("4"))
            {
                diceImage.sprite = s4;
            }
            if (value.Contains("5"))
            {
                diceImage.sprite = s5;
            }
            if (value.Contains("6"))
            {
                diceImage.sprite = s6;
            }
        }

        public void SelectCardForAdd()
        {
            // Does nothing when no card is selected in AppManager.
            if (AppManager.CurrentCard != null)
            {
                // A fresh GUID identifies this copy, so adding the same card twice makes two
                // separate entries.
                string guid = System.Guid.NewGuid().ToString();
                CardBaseRuntimeModel newCardModel = CardBaseRuntimeModel.GetCardForPlayerSaint(AppManager.CurrentPlayerSaint, AppManager.CurrentCard.Data, guid);
                AppManager.CurrentPlayerSaint.CardsRC.Add(newCardModel);

                // Add card to list of cards in db.
                AppManager.CurrentPlayerSaint.PlayerSaintData.cardGuids[guid] = newCardModel.Data.id;
                
                // The new card is already in CardsRC and cardGuids before the local save and the
                // database save run, so both saves include it.
                ContentManager.I.SavePlayerData();

                // Update DB
                AppManager.CurrentPlayerSaint.PlayerSaintData.SaveToDB();

                // Throws if EditingCardInstance was never set.
                EditingCardInstance.Refresh();

                // Refresh card list view
                if(PlayPresenter.I.playerSaintCardsListView.gameObject.activeInHierarchy)
                {
                    // The list is rebuilt only while its view is active in the hierarchy;
                    // otherwise it is left as it is.
                    PlayPresenter.I.playerSaintCardsListView.Reset();
                    PlayPresenter.I.playerSaintCardsListView.AsyncPopulate();
                }
            }
        }
    }
}
