/*
 * Shows the current play group: its name, share key, selected chapter and mission, a result
 * marker, and buttons that lead to other views. Refresh rebuilds the display from
 * AppManager.CurrentGroup.GroupData and ContentManager's downloaded chapter and mission data, and
 * it runs on every Present. SelectSaintForAdd, SelectChapter and SelectMission apply a choice made
 * in another view through AppManager's current card, chapter or mission. Each saves player data
 * and the group record and pops the view stack; the chapter and mission handlers then call
 * RefreshUIs.
 */
namespace ZALDELIA.Solvivia
{
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class GroupView : BaseView
    {
        [HideInInspector] public Button editNameButton;
        [HideInInspector] public TextMeshProUGUI groupNameText;
        [HideInInspector] public TextMeshProUGUI shareKeyText;
        [HideInInspector] public Button addSaintButton;
         [HideInInspector] public Image groupSplashImage;
        [HideInInspector] public Button groupSplashButton;
        [HideInInspector] public Button selectChapterButton;
        [HideInInspector] public TextMeshProUGUI chapterText;
        [HideInInspector] public Button selectMissionButton;
        [HideInInspector] public TextMeshProUGUI missionText;
        [HideInInspector] public Button missionResultsButton;
        [HideInInspector] public Image missionResultsImage;
        [HideInInspector] public TextMeshProUGUI missionResultsText;
        [HideInInspector] public ScrollRect saintsScrollRect;
        [HideInInspector] public RectTransform saintsContentNull;
        [HideInInspector] public Button backButton;
        [HideInInspector] public Button cardGalleryButton;
        [HideInInspector] public Button menuButton;

        public GroupView() : base()
        {

        }

        public void Awake()
        {
            editNameButton = transform.Find("Edit name button").GetComponent<Button>();
            groupNameText = transform.Find("Group name text").GetComponent<TextMeshProUGUI>();
            shareKeyText = transform.Find("Share key text").GetComponent<TextMeshProUGUI>();
            addSaintButton = transform.Find("Add saint button").GetComponent<Button>();
            groupSplashImage = transform.Find("Group splash image").GetComponent<Image>();
            // One splash-image object carries both the Image and a Button, so tapping the artwork
            // is an action separate from the chapter and mission buttons placed on top of it.
            groupSplashButton = transform.Find("Group splash image").GetComponent<Button>();
            selectChapterButton = transform.Find("Group splash image/Select chapter button").GetComponent<Button>();
            chapterText = transform.Find("Group splash image/Chapter text").GetComponent<TextMeshProUGUI>();
            selectMissionButton = transform.Find("Group splash image/Select mission button").GetComponent<Button>();
            missionText = transform.Find("Group splash image/Mission text").GetComponent<TextMeshProUGUI>();
            missionResultsButton = transform.Find("Group splash image/Mission result button").GetComponent<Button>();
            missionResultsImage = transform.Find("Group splash image/Mission result button/Image").GetComponent<Image>();
            missionResultsText = transform.Find("Group splash image/Mission result button/Text").GetComponent<TextMeshProUGUI>();
            saintsScrollRect = transform.Find("Saints null").GetComponent<ScrollRect>();
            saintsContentNull = transform.Find("Saints null/Contents null").GetComponent<RectTransform>();
            backButton = transform.Find("Back button").GetComponent<Button>();
            cardGalleryButton = transform.Find("Gallery button").GetComponent<Button>();
            menuButton = transform.Find("Menu button").GetComponent<Button>();

            backButton.onClick.SetListener(() => {
                ViewStackManager.I.NavigateBack();
            });
            cardGalleryButton.onClick.SetListener(() => {
                GeneralPresenter.I.PresentCardGallery();
            });
            menuButton.onClick.SetListener(() => {
                GeneralPresenter.I.PresentPlayGroupScreensMenu();
            });
            editNameButton.onClick.SetListener(() => {
                PlayPresenter.I.PresentEditName();
            });
            addSaintButton.onClick.SetListener(() => {
                PlayPresenter.I.PresentSaintListForAdd();
            });
            selectChapterButton.onClick.SetListener(() => {
                PlayPresenter.I.PresentChapterListForSelect();
            });
            selectMissionButton.onClick.SetListener(() => {
                PlayPresenter.I.PresentMissionListForSelect();
            });
            // Asks for a win or a loss and records the current mission GUID in the succeeded or
            // failed list; AddIfUnique keeps out repeats within a list. The two lists are
            // separate, so a mission marked Loss and later Win appears in both, and Refresh then
            // shows thumbs up because it checks the succeeded list first.
            missionResultsButton.onClick.SetListener(() => {
                var onWin = new System.Action<object[]>((object[] o) => {
                    AppManager.CurrentGroup.GroupData.missionSucceededGuids.AddIfUnique(AppManager.CurrentGroup.GroupData.currentMissionGuid);
                    ContentManager.I.SavePlayerData();
                    AppManager.CurrentGroup.GroupData.SaveToDB();
                    ViewStackManager.I.NavigateBack();
                });
                var onLose = new System.Action<object[]>((object[] o) => {
                    AppManager.CurrentGroup.GroupData.missionFailedGuids.AddIfUnique(AppManager.CurrentGroup.GroupData.currentMissionGuid);
                    ContentManager.I.SavePlayerData();
                    AppManager.CurrentGroup.GroupData.SaveToDB();
                    ViewStackManager.I.NavigateBack();
                });
                GeneralPresenter.I.PresentConfirmYesNoCancel(
                        "Mission Result",
                        "What was the result of your mission?",
                        onWin,
                        onLose,
                        "Win",
                        "Loss"
                    );
            });
            // Does nothing while AppManager.CurrentMission is null. Otherwise it makes the mission
            // the current card so the examine view shows it.
            groupSplashButton.onClick.SetListener(() => {
                if(AppManager.CurrentMission != null)
                {
                    AppManager.CurrentCard = AppManager.CurrentMission;
                    GeneralPresenter.I.PresentCardExamine();
                }
            });
        }

        public override void Present()
        {
            base.Present();
            Refresh();
        }

        /// <summary>
        /// Handles three states: no usable chapter, a chapter without a usable mission, and a
        /// chapter with a mission. Each state sets the splash sprite, the labels, the result marker
        /// and which buttons are interactable.
        /// </summary>
        public override void Refresh()
        {
            groupNameText.text = AppManager.CurrentGroup.GroupData.displayName;
            shareKeyText.text = string.Format("Share Key: {0}", AppManager.CurrentGroup.GroupData.shareKey);

            // The chapter name is the key into chapterIdToJsonModels, and SelectChapter stores a
            // display name there, so both sides must use the same string.
            if (!string.IsNullOrEmpty(AppManager.CurrentGroup.GroupData.currentChapterName) &&
                ContentManager.I.chapterIdToJsonModels.ContainsKey(AppManager.CurrentGroup.GroupData.currentChapterName) &&
                ContentManager.I.chapterIdToJsonModels[AppManager.CurrentGroup.GroupData.currentChapterName] != null)
            {   // the user has a chapter selected and has data downloaded locally.
                ChapterRuntimeModel chapterRM = null;
                // First throws when no loaded chapter has that display name. The exception is
                // swallowed and the label shows "ERROR", while the mission controls below are
                // still enabled.
                try {
                    chapterRM = (ChapterRuntimeModel)ContentManager.I.chapters.First(brm => ((ChapterRuntimeModel)brm).ChapterData.displayName == AppManager.CurrentGroup.GroupData.currentChapterName);
                } catch {
                }
                chapterText.text = chapterRM != null ? chapterRM.ChapterData.displayName : "ERROR";
                selectMissionButton.CanvasGroup().interactable = true;
                missionResultsButton.CanvasGroup().interactable = true;
                
                if (!string.IsNullOrEmpty(AppManager.CurrentGroup.GroupData.currentMissionGuid) && 
                    ContentManager.I.cardMissionIdToJsonModels.ContainsKey(AppManager.CurrentGroup.GroupData.currentMissionGuid) &&
                    ContentManager.I.cardMissionIdToJsonModels[AppManager.CurrentGroup.GroupData.currentMissionGuid] != null)
                {   // the user has a mission selected and has data downloaded locally.
                    var missionCJM = ContentManager.I.cardMissionIdToJsonModels[AppManager.CurrentGroup.GroupData.currentMissionGuid];
                    // Resolves the runtime mission by matching CardId against the JSON model's id
                    // and stores it in AppManager.CurrentMission, which the splash button reads.
                    AppManager.CurrentMission = (CardBaseRuntimeModel)ContentManager.I.cardMissions.First(brm => ((CardBaseRuntimeModel)brm).CardId == missionCJM.id);

                    missionText.text = missionCJM.displayName;
                    // The sprite lookup tries the CardIDStr form first and falls back to the
                    // CardId overload when that returns null.
                    groupSplashImage.sprite = ContentManager.I.GetMissionSprite(AppManager.CurrentMission.CardIDStr);
                    if( groupSplashImage.sprite == null )
                    {
                        groupSplashImage.sprite = ContentManager.I.GetMissionSprite(AppManager.CurrentMission.CardId);
                    }
                    // Once any result exists, the marker is thumbs up if the mission is in the
                    // succeeded list and thumbs down otherwise. With no result, the text label is
                    // shown instead.
                    if (AppManager.CurrentGroup.HasMissionResultsData(AppManager.CurrentGroup.GroupData.currentMissionGuid))
                    {
                        missionResultsImage.gameObject.SetActive(true);
                        missionResultsText.gameObject.SetActive(false);
                        if (AppManager.CurrentGroup.GroupData.missionSucceededGuids.Contains(AppManager.CurrentGroup.GroupData.currentMissionGuid))
                        {
                            missionResultsImage.sprite = Resources.Load<Sprite>("Sprites/spr ui icon thumbs up 01");
                        }
                        else
                        {
                            missionResultsImage.sprite = Resources.Load<Sprite>("Sprites/spr ui icon thumbs down 01");
                        }
                    }
                    else
                    {
                        missionResultsText.gameObject.SetActive(true);
                        missionResultsImage.gameObject.SetActive(false);
                    }
                }
                else
                {   // no mission selected.
                    // With a chapter but no mission, the chapter's own image is used, or the empty
                    // sprite when the chapter lookup above failed; recording a result is disabled.
                    groupSplashImage.sprite = chapterRM != null ? chapterRM.GetImageSprite() : ContentManager.I.EmptyChapMissSprite;
                    missionText.text = "No mission selected";
                    missionResultsText.gameObject.SetActive(true);
                    missionResultsImage.gameObject.SetActive(false);
                    missionResultsButton.CanvasGroup().interactable = false;
                }
            }
            else
            {   // no chapter selected.
                // No chapter means no mission, so both mission selection and results are disabled.
                groupSplashImage.sprite = ContentManager.I.EmptyChapMissSprite;
                chapterText.text = "No chapter selected";
                missionText.text = "No mission selected";
                selectMissionButton.CanvasGroup().interactable = false;
                missionResultsButton.CanvasGroup().interactable = false;
                missionResultsText.gameObject.SetActive(true);
                missionResultsImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing when no card is current. Otherwise it creates a player saint record with a
        /// fresh GUID, linked to the current user and group, and adds it to both the JSON player
        /// data and the runtime collection before saving.
        /// </summary>
        public void SelectSaintForAdd()
        {
            if (AppManager.CurrentCard != null)
            {
                var pjm = new PlayerSaintJsonModel();
                pjm.guid = System.Guid.NewGuid().ToString();
                pjm.creatorGuid = AppManager.CurrentUser.uid;
                pjm.saintCardId = AppManager.CurrentCard.CardId;
                pjm.displayName = AppManager.CurrentCard.DisplayName;
                pjm.playGroupGuid = AppManager.CurrentGroup.GroupData.guid;

                ContentManager.I.playerDataModel.playerSaints.Add(pjm);
                // The runtime model gets null as its first argument and wraps the same JSON object
                // that was just added to playerSaints.
                var prm = new PlayerSaintRuntimeModel(null, pjm);
                ContentManager.I.playerSaintsRC.Add(prm);

                ContentManager.I.SavePlayerData();
                AppManager.CurrentGroup.GroupData.SaveToDB();
                pjm.SaveToDB();

                ViewStackManager.I.NavigateBack();
            }
        }

        public void SelectChapter()
        {
            if (AppManager.CurrentChapter != null)
            {
                // Stores the chapter's display name, which Refresh later matches against both
                // chapterIdToJsonModels and the loaded chapters.
                AppManager.CurrentGroup.GroupData.currentChapterName = AppManager.CurrentChapter.DisplayName;
                if(!string.IsNullOrEmpty(AppManager.CurrentGroup.GroupData.currentMissionGuid) && ContentManager.I.cardMissionIdToJsonModels.ContainsKey(AppManager.CurrentGroup.GroupData.currentMissionGuid) )
                {
                    var cjm = ContentManager.I.cardMissionIdToJsonModels[AppManager.CurrentGroup.GroupData.currentMissionGuid];
                    // Example: a mission is chosen under chapter A, then chapter B is selected and
                    // its package lacks that mission's JSON model. Both the stored GUID and
                    // AppManager.CurrentMission are cleared, so Refresh shows "No mission
                    // selected"; a GUID with no loaded JSON model is kept.
                    if( AppManager.CurrentChapter.Package().cardMissionJsonModels.Contains( cjm ) == false )
                    {   // the current selected mission is no longer part of the selected chapter, so reset the mission.
                        AppManager.CurrentGroup.GroupData.currentMissionGuid = null;
                        AppManager.CurrentMission = null;
                    }
                }
                ContentManager.I.SavePlayerData();
                AppManager.CurrentGroup.GroupData.SaveToDB();

                // Navigating back happens before RefreshUIs, so the refresh runs with the
                // selection view already popped.
                ViewStackManager.I.NavigateBack();
                AppManager.CurrentGroup.RefreshUIs();
            }
        }

        public void SelectMission()
        {
            if (AppManager.CurrentMission != null)
            {
                // The mission's id becomes currentMissionGuid, and missionStartedGuids records it
                // once however many times it is selected.
                AppManager.CurrentGroup.GroupData.currentMissionGuid = AppManager.CurrentMission.CardData.id;
                AppManager.CurrentGroup.GroupData.missionStartedGuids.AddIfUnique(AppManager.CurrentGroup.GroupData.currentMissionGuid);
                ContentManager.I.SavePlayerData();
                AppManager.CurrentGroup.GroupData.SaveToDB();

                ViewStackManager.I.NavigateBack();
                AppManager.CurrentGroup.RefreshUIs();
            }
        }
    }
}
