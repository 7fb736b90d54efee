/*
 * Builds pooled menu entries. GetMenuInstance pops one from the "Menu" pool, parents it, sets its
 * label and wires its button to run the caller's action and then reset the menu view. Reset blanks
 * the label and clears the listeners, so the next pop starts without old handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZALDELIA;
using System;

namespace ZALDELIA.Solvivia {
    public class MenuInstance : BaseInstance {
        public Button button;
        public TextMeshProUGUI text;

        public MenuInstance() : base() {
        }

        public void Awake() {
            button = GetComponent<Button>();
            text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        }

        public static MenuInstance GetMenuInstance(RectTransform parent, string text, Action<object[]> action, object[] args = null, bool enableInteraction = true) {
            var instance = PoolManager.I.GetPooler("Menu").Pop<MenuInstance>();

            // Passing false keeps the entry's local position, scale and size instead of preserving
            // its world placement.
            instance.RectTransform().SetParent(parent, false);
            instance.text.text = text;
            instance.button.onClick.SetListener(() => {
                { action(args); }
            });
            // This listener is added after the caller's action, so a click runs the action first
            // and resets the menu view afterwards. args may be null and is passed on as is.
            instance.button.onClick.AddListener(delegate {
                GeneralPresenter.I.menuView.Reset(true);
            });

            instance.CanvasGroup().SetInteractible(enableInteraction);

            return instance;
        }

        public override void Reset() {
            text.text = "ERR";
            button.onClick.RemoveAllListeners();

            base.Reset();
        }
    }
}
