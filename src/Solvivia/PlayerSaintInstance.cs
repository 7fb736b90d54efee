/*
 * Drives one saint row. It shows the saint's name and deck size and, for saints the user owns, an
 * edit button that slides the background left through a DOTween sequence to reveal a retire
 * button. Retiring asks for confirmation; on yes the saint is removed from the current group, from
 * the global lists and saved data, and from Firebase. Initialize links the runtime model to this
 * row and Reset unlinks it, kills any slide and blanks the texts. While a slide runs, _animating
 * blocks the row and retire buttons.
 */
using System;
using Firebase.Database;
using ZALDELIA;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ZALDELIA.Solvivia {
    public class PlayerSaintInstance : BaseInstance {
        public Sprite menuSprite;
        public Sprite cancelSprite;

        public Button button;
        public Button retireSaintButton;
        public RectTransform backgroundNull;
        public TextMeshProUGUI saintNameText;
        public TextMeshProUGUI saintInfoText;
        public Button editButton;
        public Image editButtonImage;

        /// <summary>
        /// True while a slide runs; the row and retire buttons ignore taps meanwhile.
        /// </summary>
        private bool _animating = false;

        /// <summary>
        /// The active slide. Each Show, Hide and Reset kills and replaces it, so the remaining
        /// callbacks of an interrupted slide do not run.
        /// </summary>
        private Sequence _seq;

        public PlayerSaintInstance() : base() {
        }

        public void Awake() {
            button = GetComponent<Button>();
            retireSaintButton = transform.Find("Retrire saint button").GetComponent<Button>();
            backgroundNull = transform.Find("Background image").GetComponent<RectTransform>();
            saintNameText = transform.Find("Background image/Saint name text").GetComponent<TextMeshProUGUI>();
            saintInfoText = transform.Find("Background image/Info text").GetComponent<TextMeshProUGUI>();
            editButton = transform.Find("Background image/Edit button").GetComponent<Button>();
            editButtonImage = transform.Find("Background image/Edit button/Edit button bg image/Edit icon").GetComponent<Image>();

            retireSaintButton.onClick.SetListener(() => {
                if (!_animating) {
                    // retire this saint which in reality removes it from the group and deletes it
                    Action<object[]> OnYes = (o) => {
                        // Closes the confirm dialog before deleting.
                        ViewStackManager.I.NavigateBack(false);

                        // delete the player saint
                        var psrm = runtime as PlayerSaintRuntimeModel;

                        // remove in group
                        if (AppManager.CurrentGroup.PlayerSaintsRC.Contains(psrm)) {
                            AppManager.CurrentGroup.PlayerSaintsRC.Remove(psrm);
                        }
                        if (AppManager.CurrentGroup.GroupData.playerSaintGuids.Contains(psrm.PlayerSaintData.guid)) {
                            AppManager.CurrentGroup.GroupData.playerSaintGuids.Remove(psrm.PlayerSaintData.guid);
                        }

                        // remove globally
                        if (ContentManager.I.playerSaintsRC.Contains(psrm)) {
                            ContentManager.I.playerSaintsRC.Remove(psrm);
                        }
                        if (ContentManager.I.playerDataModel.playerSaints.Contains(psrm.PlayerSaintData)) {
                            ContentManager.I.playerDataModel.playerSaints.Remove(psrm.PlayerSaintData);
                        }
                        // Saves once all local removals are done, so the stored data no longer
                        // lists the saint.
                        ContentManager.I.SavePlayerData();

                        // The remote deletes are not awaited. The group path uses the saint's own
                        // playGroupGuid, not AppManager.CurrentGroup.
                        FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("saints/{0}", psrm.PlayerSaintData.guid)).RemoveValueAsync();
                        FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("groups/{0}/playerSaintGuids/{1}", psrm.PlayerSaintData.playGroupGuid, psrm.PlayerSaintData.guid)).RemoveValueAsync();
                    };
                    Action<object[]> OnNo = (o) => {
                        // No leaves the saint untouched, closes the dialog and slides the options
                        // shut.
                        ViewStackManager.I.NavigateBack(false);

                        // reset buttons
                        HideEditOptions();
                    };
                    GeneralPresenter.I.PresentConfirmYesNo("Confirm Delete", "This will permanently delete this Saint.\r\n\r\nAre you sure?", OnYes, OnNo);
                }
            });

            backgroundNull.anchoredPosition = Vector2.zero;
            editButton.onClick.SetListener(() => {
                ShowEditOptions();
            });
        }

        public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action) {
            base.Initialize(parentView, runtime, arg, action);

            backgroundNull.anchoredPosition = Vector2.zero;
            var psrm = this.runtime as PlayerSaintRuntimeModel;
            psrm.PlayerSaintInstance = this;

            // Only saints that belong to this user get the edit button, and with it a way to reach
            // retire.
            if (!psrm.BelongsToMe) {
                editButtonImage.gameObject.SetActive(false);
                editButton.gameObject.SetActive(false);
            } else {
                editButtonImage.gameObject.SetActive(true);
                editButton.gameObject.SetActive(true);
                editButtonImage.sprite = menuSprite;
                editButton.onClick.SetListener(() => {
                    ShowEditOptions();
                });
            }

            // Uses the psrm read in this Initialize call; the handler is set again each time the
            // row is initialized.
            button.onClick.SetListener(() => {
                if (!_animating) {
                    AppManager.CurrentPlayerSaint = psrm;
                    PlayPresenter.I.PresentSaint();
                    HideEditOptions();
                }
            });

            Refresh();
        }

        public override void Refresh() {
            // The mask is off at rest; ShowEditOptions turns it on to clip the slid background.
            GetComponent<Image>().enabled = false;
            GetComponent<Mask>().enabled = false;

            var psrm = runtime as PlayerSaintRuntimeModel;
            saintNameText.text = psrm.PlayerSaintData.displayName;

            // The deck size comes from the model's CardsRC, so 12 cards give "12 cards in deck".
            saintInfoText.text = string.Format("{0} cards in deck", psrm.CardsRC.Count);
        }

        public override void Reset() {
            var psrm = runtime as PlayerSaintRuntimeModel;
            // Unlinks the model from this row before base.Reset runs.
            psrm.PlayerSaintInstance = null;


            _animating = false;
            if (_seq != null) {
                _seq.Kill();
            }
            // Leaves an empty sequence after the kill, so a slide in progress stops midway;
            // _animating is cleared here by hand.
            _seq = DOTween.Sequence();

            editButton.onClick.RemoveAllListeners();

            saintNameText.text = "ERR";
            saintInfoText.text = "ERR";

            base.Reset();
        }

        private void ShowEditOptions() {
            var animTime = 0.33f;

            if (_seq != null) {
                _seq.Kill();
            }
            _seq = DOTween.Sequence();

            // The edit button has no handler during the 0.33 s slide from x 0 to x -150. The final
            // callback wires it to HideEditOptions.
            editButton.onClick.RemoveAllListeners();

            _seq.AppendCallback(() => {
                _animating = true;

                backgroundNull.anchoredPosition = Vector2.zero;
                editButtonImage.sprite = cancelSprite;
                GetComponent<Image>().enabled = true;
                GetComponent<Mask>().enabled = true;

                retireSaintButton.gameObject.SetActive(true);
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
            // Reverses ShowEditOptions: the icon changes first and the background slides back to x
            // 0. At the end the mask is turned off, the retire button hidden and the edit button
            // wired to ShowEditOptions.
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

                retireSaintButton.gameObject.SetActive(false);
            });
        }
    }
}
