/*
 * Drives one group row in a list. Awake finds the child widgets and wires the row, leave and edit
 * buttons. Initialize binds a GroupRuntimeModel, links the model back to this row and calls
 * Refresh to fill in the group name, the saint names and the chapter and mission text. The edit
 * button slides the background left to reveal the leave button, and back again, through a DOTween
 * sequence held in _seq. While a slide runs, _animating blocks the row and leave buttons. Reset
 * unlinks the model, kills the sequence and blanks the texts so the row can be reused.
 */
using Firebase.Database;
using System.Linq;
using ZALDELIA;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ZALDELIA.Solvivia {
    public class GroupInstance : BaseInstance {
        /// <summary>
        /// Icon shown on the edit button while the options are closed; cancelSprite replaces it
        /// while they are open.
        /// </summary>
        public Sprite menuSprite;
        public Sprite cancelSprite;

        public Button button;
        public Button leaveGroupButton;
        public RectTransform backgroundNull;
        public TextMeshProUGUI groupNameText;
        public TextMeshProUGUI playerNamesText;
        public TextMeshProUGUI missionInfoText;
        public Button editButton;
        public Image editButtonImage;

        /// <summary>
        /// True from the first callback of a slide until its last, so taps on the row or the leave
        /// button during the 0.33 s move are ignored.
        /// </summary>
        private bool _animating = false;

        /// <summary>
        /// The one active slide. ShowEditOptions, HideEditOptions and Reset each kill it before
        /// building a new one. Kill does not complete a tween, so callbacks it has not reached
        /// never run, and each new sequence sets the sprite and _animating itself.
        /// </summary>
        private Sequence _seq;

        public GroupInstance() : base() {
        }

        public void Awake() {
            // The child paths are fixed. Find returns null for a missing child, so renaming any of
            // these objects makes the GetComponent call that follows throw.
            button = GetComponent<Button>();
            leaveGroupButton = transform.Find("Leave group button").GetComponent<Button>();
            backgroundNull = transform.Find("Background image").GetComponent<RectTransform>();
            groupNameText = transform.Find("Background image/Group name text").GetComponent<TextMeshProUGUI>();
            playerNamesText = transform.Find("Background image/Player names text").GetComponent<TextMeshProUGUI>();
            missionInfoText = transform.Find("Background image/Mission info text").GetComponent<TextMeshProUGUI>();
            editButton = transform.Find("Background image/Edit button").GetComponent<Button>();
            editButtonImage = transform.Find("Background image/Edit button/Edit button bg image/Edit icon").GetComponent<Image>();

            button.onClick.SetListener(() => {
                if (!_animating) {
                    // The tapped row's group becomes the app-wide current group before its chapter
                    // and mission are looked up.
                    AppManager.CurrentGroup = runtime as GroupRuntimeModel;

                    if (!string.IsNullOrEmpty(AppManager.CurrentGroup.GroupData.currentChapterName)) {
                        // First throws when no chapter's DisplayName matches. The catch only logs,
                        // and because the assignment never runs, CurrentChapter keeps whatever it
                        // held before.
                        try {
                            AppManager.CurrentChapter = ContentManager.I.chapters.First(brm => (brm as ChapterRuntimeModel).DisplayName == AppManager.CurrentGroup.GroupData.currentChapterName) as ChapterRuntimeModel;
                        } catch {
                            Debug.LogErrorFormat("Could find chapter named: {0}", AppManager.CurrentGroup.GroupData.currentChapterName);
                        }
                    }

                    if (!string.IsNullOrEmpty(AppManager.CurrentGroup.GroupData.currentMissionGuid)) {
                        // The same applies to the mission: it is matched by CardId against the
                        // saved guid, and on no match CurrentMission keeps its old value.
                        try {
                            AppManager.CurrentMission = ContentManager.I.cardMissions.First(brm => (brm as CardBaseRuntimeModel).CardId == AppManager.CurrentGroup.GroupData.currentMissionGuid) as CardBaseRuntimeModel;
                        } catch {
                            Debug.LogErrorFormat("Could find mission guid: {0}", AppManager.CurrentGroup.GroupData.currentMissionGuid);
                        }
                    }

                    PlayPresenter.I.PresentGroup();
                    // Closes any open edit options after the group view is presented.
                    HideEditOptions();
                }
            });

            leaveGroupButton.onClick.SetListener(() => {
                if (!_animating && runtime != null) {
                    var gRuntime = runtime as GroupRuntimeModel;

                    // Drops the group from the runtime list and from saved player data, then
                    // saves. After that it removes the membership in Firebase on both sides: this
                    // user under the group, and the group under this user.
                    ContentManager.I.groupsRC.Remove(gRuntime);
                    // Iterates over a copy because entries are removed inside the loop, and
                    // removing from the list being enumerated would throw. Every entry that ==
                    // this group's data is removed.
                    foreach (var g in ContentManager.I.playerDataModel.groups.ToArray()) {
                        if (gRuntime.GroupData == g) {
                            ContentManager.I.playerDataModel.groups.Remove(g);
                        }
                    }
                    ContentManager.I.SavePlayerData();

                    // The RemoveValueAsync tasks are not awaited, so the handler returns before
                    // the deletes complete.
                    FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("groups/{0}/userIds/{1}", gRuntime.GroupData.guid, AppManager.CurrentUser.uid)).RemoveValueAsync();
                    FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("users/{0}/groupIds/{1}", AppManager.CurrentUser.uid, gRuntime.GroupData.guid)).RemoveValueAsync();
                }
            });

            // The background starts at rest, so the row begins closed.
            backgroundNull.anchoredPosition = Vector2.zero;
            editButton.onClick.SetListener(() => {
                ShowEditOptions();
            });
        }

        public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action) {
            base.Initialize(parentView, runtime, arg, action);

            backgroundNull.anchoredPosition = Vector2.zero;
            // Puts a reused row back in the closed state: background at x 0, menu icon, and an
            // edit button that opens the options.
            editButtonImage.sprite = menuSprite;
            editButton.onClick.SetListener(() => {
                ShowEditOptions();
            });

            var groupRuntimeModel = this.runtime as GroupRuntimeModel;
            // Back-reference so the model can reach the row that shows it; Reset sets it back to
            // null.
            groupRuntimeModel.GroupInstance = this;

            Refresh();
        }

        public override void Refresh() {
            // At rest the root Image and Mask are off, so nothing is clipped. ShowEditOptions
            // turns them on while the background is slid.
            GetComponent<Image>().enabled = false;
            GetComponent<Mask>().enabled = false;

            var groupRuntimeModel = runtime as GroupRuntimeModel;

            groupNameText.text = groupRuntimeModel.GroupData.displayName;

            // "No Saints Yet" | ex: "Guy, Girl, Other Dude"
            var playerNames = "No Saints Yet";
            // Joins each saint's display name with ", ", so saints named A and B give "A, B". With
            // no saints the placeholder stays.
            if (groupRuntimeModel.PlayerSaintsRC.Count > 0) {
                playerNames = string.Join(", ", groupRuntimeModel.PlayerSaintsRC
                    .Select(brm => brm as PlayerSaintRuntimeModel)
                    .Select(psrm => psrm.PlayerSaintData.displayName)
                    .ToArray());
            }
            playerNamesText.text = playerNames;

            // ex: "Chapter Name : Mission 1"
            // ex: "Chapter Name : No mission"
            // ex: "No chapter : No mission"
            var missionInfo = string.Empty;
            // A chapter name or mission guid missing from its map shows "No chapter" or "No
            // mission".
            if (!string.IsNullOrEmpty(groupRuntimeModel.GroupData.currentChapterName)
                && ContentManager.I.chapterNameToPackageModels.ContainsKey(groupRuntimeModel.GroupData.currentChapterName)
                && ContentManager.I.chapterNameToPackageModels[groupRuntimeModel.GroupData.currentChapterName] != null) {

                var chosenPackageModel = ContentManager.I.chapterNameToPackageModels[groupRuntimeModel.GroupData.currentChapterName];

                missionInfo = string.Format("{0} : ", chosenPackageModel.displayName);

                // The mission is only looked up once the chapter is found. A valid mission guid
                // with an unknown chapter therefore still shows "No chapter : No mission".
                if (!string.IsNullOrEmpty(groupRuntimeModel.GroupData.currentMissionGuid)
                    && ContentManager.I.cardMissionIdToJsonModels.ContainsKey(groupRuntimeModel.GroupData.currentMissionGuid)
                    && ContentManager.I.cardMissionIdToJsonModels[groupRuntimeModel.GroupData.currentMissionGuid] != null) {

                    missionInfo += ContentManager.I.cardMissionIdToJsonModels[groupRuntimeModel.GroupData.currentMissionGuid].displayName;
                } else {
                    missionInfo += "No mission";
                }
            } else {
                missionInfo = "No chapter : ";
                missionInfo += "No mission";
            }
            missionInfoText.text = missionInfo;
        }

        public override void Reset() {
            var groupRuntimeModel = runtime as GroupRuntimeModel;
            // Unlinks the model from this row, reading it from runtime before base.Reset runs.
            groupRuntimeModel.GroupInstance = null;

            _animating = false;
            if (_seq != null) {
                _seq.Kill();
            }
            // Leaves an empty sequence in _seq after the kill. A slide in progress stops where it
            // is and its remaining callbacks never run, which is why _animating is cleared here by
            // hand.
            _seq = DOTween.Sequence();

            // Initialize sets the edit handler again when the row is reused.
            editButton.onClick.RemoveAllListeners();

            groupNameText.text = "ERR";
            playerNamesText.text = "ERR";
            missionInfoText.text = "ERR";

            base.Reset();
        }

        private void ShowEditOptions() {
            // The slide takes 0.33 s and moves the background from x 0 to x -150 relative to its
            // anchor, uncovering the area where the leave button is shown.
            var animTime = 0.33f;

            if (_seq != null) {
                _seq.Kill();
            }
            _seq = DOTween.Sequence();

            // The edit button has no handler during the slide, so a second tap cannot start
            // another one. The last callback installs HideEditOptions as the new handler.
            editButton.onClick.RemoveAllListeners();

            _seq.AppendCallback(() => {
                _animating = true;

                backgroundNull.anchoredPosition = Vector2.zero;
                editButtonImage.sprite = cancelSprite;
                // Turning on the root Image and Mask clips the slid background to the row's own
                // rectangle.
                GetComponent<Image>().enabled = true;
                GetComponent<Mask>().enabled = true;

                leaveGroupButton.gameObject.SetActive(true);
            });

            _seq.Append(backgroundNull.DOAnchorPos(new Vector2(-150, 0), animTime));

            _seq.AppendCallback(() => {
                _animating = false;
                editButton.onClick.SetListener(() => {
                    HideEditOptions();
                });
            });
        }

        private void HideEditOptions() {
            // Reverses ShowEditOptions: the icon changes first, then the background slides back to
            // x 0. The mask is disabled and the leave button hidden only at the end, so the button
            // stays visible until it is covered.
            var animTime = 0.33f;

            if (_seq != null) {
                _seq.Kill();
            }
            _seq = DOTween.Sequence();

            editButton.onClick.RemoveAllListeners();

            _seq.AppendCallback(() => {
                _animating = true;
                editButtonImage.sprite = menuSprite;
            });

            _seq.Append(backgroundNull.DOAnchorPos(Vector2.zero, animTime));

            _seq.AppendCallback(() => {
                _animating = false;
                editButton.onClick.SetListener(() => {
                    ShowEditOptions();
                });

                GetComponent<Image>().enabled = false;
                GetComponent<Mask>().enabled = false;

                leaveGroupButton.gameObject.SetActive(false);
            });
        }
    }
}
