/*
 * Shows one chapter as a button using the ChapterRuntimeModel supplied as runtime, with its
 * display name as the label and its image as the button sprite. A tap stores that chapter in
 * AppManager.CurrentChapter before invoking the action passed to Initialize, so the action can
 * read the chosen chapter; Reset clears the listener and label before the base reset.
 */
using System.ComponentModel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Android;

namespace ZALDELIA
{
    namespace Solvivia
    {
        public class ChapterInstance : BaseInstance
        {
            public ChapterRuntimeModel chapterRuntimeModel;

            public UnityEngine.UI.Button button;
            public TMPro.TextMeshProUGUI chapterNameText;
            public TMPro.TextMeshProUGUI chapterInfoText;

            public void Awake()
            {
                button = this.GetComponent<UnityEngine.UI.Button>();
                chapterNameText = this.transform.Find("Chapter name text").GetComponent<TMPro.TextMeshProUGUI>();
                chapterInfoText = this.transform.Find("Chapter info text").GetComponent<TMPro.TextMeshProUGUI>();
            }

            public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action)
            {
                base.Initialize(parentView, runtime, arg, action);

                // runtime is cast with as, so any other model type leaves this null and the next
                // line throws.
                chapterRuntimeModel = this.runtime as ChapterRuntimeModel;

                chapterNameText.text = chapterRuntimeModel.DisplayName;
                button.image.sprite = chapterRuntimeModel.GetImageSprite();

                // Setting CurrentChapter before the action runs is what lets the handler find the
                // chapter that was tapped.
                button.onClick.SetListener(() =>
                {
                    AppManager.CurrentChapter = this.chapterRuntimeModel;

                    if (this.action != null)
                        this.action();
                });
            }

            public override void Reset()
            {
                button.onClick.RemoveAllListeners();
                chapterNameText.text = "ERR";
                base.Reset();
            }
        }
    }
}
