/*
 * Renders a header row whose label comes from the Initialize argument and whose arrow rotates to
 * show whether the parent placeholder is expanded. Awake finds the button, arrow and label by
 * hierarchy path, Initialize binds the supplied action to the button and calls Refresh, and Reset
 * puts placeholder text back before the base reset.
 */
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
        public class CardHeaderInstance : BaseInstance
        {
            public UnityEngine.UI.Button button;
            public UnityEngine.UI.Image arrowImage;
            public TMPro.TextMeshProUGUI headerNameText;
            private bool _expanded = false;
            private CardInstanceType _cit;

            public void Awake()
            {
                button = this.GetComponent<UnityEngine.UI.Button>();
                // Transform.Find returns null when the path is missing, so a renamed child makes
                // GetComponent throw here.
                arrowImage = this.transform.Find("Background image/Arrow image").GetComponent<UnityEngine.UI.Image>();
                headerNameText = this.transform.Find("Background image/Header name text").GetComponent<TMPro.TextMeshProUGUI>();
            }

            public override void Initialize(BaseView parentView, BaseRuntimeModel runtime, object arg, UnityAction action)
            {
                base.Initialize(parentView, runtime, arg, action);

                button.onClick.SetListener(this.action);
                Refresh();
            }

            public override void Refresh()
            {
                // arg is cast with as, so a non-string argument leaves the label empty instead of
                // throwing.
                headerNameText.text = arg as string;

                if (parentPlaceHolder.isExpanded)
                {
                    // -90 degrees on Z turns the arrow a quarter turn clockwise for the expanded
                    // state; identity is the collapsed pose.
                    arrowImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                }
                else
                {
                    arrowImage.transform.localRotation = Quaternion.identity;
                }
            }

            public override void Reset()
            {
                headerNameText.text = "ERR";
                base.Reset();
            }
        }
    }
}
