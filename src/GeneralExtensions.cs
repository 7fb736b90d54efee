using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZALDELIA
{
    /// <summary>
    /// Small helpers used across the views, rows and managers.
    /// </summary>
    public static class GeneralExtensions
    {
        // Components on the same object

        public static CanvasGroup CanvasGroup(this Component component)
        {
            return component.GetComponent<CanvasGroup>();
        }

        public static RectTransform RectTransform(this Component component)
        {
            return component.GetComponent<RectTransform>();
        }

        public static LayoutElement LayoutElement(this Component component)
        {
            return component.GetComponent<LayoutElement>();
        }

        public static LayoutElement LayoutElement(this GameObject gameObject)
        {
            return gameObject.GetComponent<LayoutElement>();
        }

        public static ContentSizeFitter ContentSizeFitter(this Component component)
        {
            return component.GetComponent<ContentSizeFitter>();
        }

        public static Button Button(this Component component)
        {
            return component.GetComponent<Button>();
        }

        // CanvasGroup

        /// <summary>
        /// Shown, interactable and hit by taps.
        /// </summary>
        public static void TurnOn(this CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Hidden, not interactable and let taps through.
        /// </summary>
        public static void TurnOff(this CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        public static bool IsShown(this CanvasGroup canvasGroup)
        {
            return canvasGroup.alpha > 0f;
        }

        /// <summary>
        /// Hides by alpha only, so a later fade brings it back as it was.
        /// </summary>
        public static void Hide(this CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 0f;
        }

        public static void SetInteractible(this CanvasGroup canvasGroup, bool interactable)
        {
            canvasGroup.interactable = interactable;
        }

        // Sizes

        public static void SetHeight(this LayoutElement layoutElement, float height)
        {
            layoutElement.minHeight = height;
            layoutElement.preferredHeight = height;
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
        }

        public static void SetSize(this RectTransform rectTransform, Vector2 size)
        {
            rectTransform.sizeDelta = size;
        }

        // GameObject

        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayerRecursively(layer);
            }
        }

        /// <summary>
        /// Absolute path in the form GameObject.Find takes, e.g. "/Main Canvas/Main View".
        /// </summary>
        public static string GetScenePath(this GameObject gameObject)
        {
            string path = "/" + gameObject.name;
            Transform parent = gameObject.transform.parent;
            while (parent != null)
            {
                path = "/" + parent.name + path;
                parent = parent.parent;
            }
            return path;
        }

        // Events

        /// <summary>
        /// Replaces every listener added from code with this one.
        /// </summary>
        public static void SetListener(this UnityEvent unityEvent, UnityAction action)
        {
            unityEvent.RemoveAllListeners();
            unityEvent.AddListener(action);
        }

        // Text

        /// <summary>
        /// Shrinks the label uniformly so text wider than its rect fits the rect's width; text that
        /// fits is shown at scale 1. Call ForceMeshUpdate first so the width is the new text's.
        /// </summary>
        public static void ScaleToWidth(this TextMeshProUGUI text)
        {
            float width = text.rectTransform.rect.width;
            float textWidth = text.preferredWidth;
            float scale = (textWidth > width && textWidth > 0f) ? width / textWidth : 1f;
            text.rectTransform.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Picks the wording for the platform from markers "[phone wording|desktop wording]":
        /// desktop players get the second part, phones and tablets the first. Brackets without a
        /// "|" inside, such as [[ICON]] tokens, are left alone.
        /// </summary>
        public static string PlatformMessageParse(this string value)
        {
            bool desktop = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer;
            return Regex.Replace(value, @"\[([^\[\]|]*)\|([^\[\]|]*)\]", match => desktop ? match.Groups[2].Value : match.Groups[1].Value);
        }

        /// <summary>
        /// Keeps the end of a long text: "someone@example.com" limited to 12 gives "...xample.com".
        /// </summary>
        public static string LimitWithElipsesBeginning(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength) return value;
            return "..." + value.Substring(value.Length - Math.Max(0, maxLength - 3));
        }

        /// <summary>
        /// "RRGGBBAA" (or "RRGGBB", opaque) to a Color.
        /// </summary>
        public static Color HexToColor(this string hex)
        {
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }

        // Collections

        public static void AddIfUnique<T>(this List<T> list, T item)
        {
            if (!list.Contains(item)) list.Add(item);
        }

        public static void AddRange(this CompositeDisposable disposables, IEnumerable<IDisposable> items)
        {
            foreach (IDisposable item in items)
            {
                disposables.Add(item);
            }
        }
    }
}
