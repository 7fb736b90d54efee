/*
 * Shows one mission card in a list. Initialize binds a CardBaseRuntimeModel, fits the name to the
 * text's width, picks the mission sprite and wires the card button to open card examine. Its arg
 * must be a CardInstanceType and decides whether the edit button appears. Reset clears the
 * handlers and the name so the card can be reused.
 */
using ZALDELIA;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ZALDELIA.Solvivia {
    public class MissionInstance : BaseInstance {
        public Button button;
        public TextMeshProUGUI missionNameText;
        public TextMeshProUGUI missionInfoText;
        public Button editButton;

        public MissionInstance() : base() {
        }

        public void Awake() {
            button = GetComponent<Button>();
            missionNameText = transform.Find("Mission name text").GetComponent<TextMeshProUGUI>();
            missionInfoText = transform.Find("Mission info text").GetComponent<TextMeshProUGUI>();
            editButton = transform.Find("Edit button").GetComponent<Button>();
        }

        public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action) {
            base.Initialize(parentView, runtime, arg, action);

            var cardMissionModel = runtime as CardBaseRuntimeModel;
            missionNameText.text = cardMissionModel.DisplayName;
            // Rebuilds the text mesh now, so the width fit that follows works on the new name
            // rather than the previous name's geometry.
            missionNameText.ForceMeshUpdate();
            missionNameText.ScaleToWidth();

            // Looks up the sprite by CardIDStr first, and falls back to CardId only when that
            // lookup gives null.
            button.image.sprite = ContentManager.I.GetMissionSprite(cardMissionModel.CardIDStr);
            if (button.image.sprite == null) {
                button.image.sprite = ContentManager.I.GetMissionSprite(cardMissionModel.CardId);
            }

            button.onClick.SetListener(() => {
                // Clicking the card makes it the current card before card examine is presented.
                AppManager.CurrentCard = this.runtime as CardBaseRuntimeModel;
                GeneralPresenter.I.PresentCardExamine();
            });

            // This is an unboxing cast: arg must be a boxed CardInstanceType, and a null or any
            // other type throws here.
            var cardInstanceType = (CardInstanceType)this.arg;
            if (cardInstanceType == CardInstanceType.SelectingOther) {
                editButton.gameObject.SetActive(true);
                // In SelectingOther mode, the edit button makes this mission current and then runs
                // the action passed to Initialize, if there is one.
                editButton.onClick.SetListener(() => {
                    AppManager.CurrentMission = this.runtime as CardBaseRuntimeModel;
                    if (this.action != null) {
                        this.action();
                    }
                });
            } else {
                // In every other mode the edit button is hidden, so only the card button responds.
                editButton.gameObject.SetActive(false);
            }
        }

        public override void Reset() {
            button.onClick.RemoveAllListeners();
            editButton.onClick.RemoveAllListeners();
            // Only the name is blanked; the sprite and info text are left as they are until the
            // next Initialize.
            missionNameText.text = "ERR";

            base.Reset();
        }
    }
}
