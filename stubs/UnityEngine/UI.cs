// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems): the UI components hold their
// settings only. Nothing is drawn and there is no layout engine, so the layout rebuild is a no-op;
// the host reads these components to tell what is shown and to tap buttons.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    /// <summary>Base of everything drawn on a canvas (Image, TextMeshProUGUI).</summary>
    public abstract class Graphic : UIBehaviour
    {
        protected Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        /// <summary>The target graphic as an Image; without one set, the Image on this object.</summary>
        public Image image
        {
            get { return targetGraphic != null ? targetGraphic as Image : GetComponent<Image>(); }
            set { targetGraphic = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public Vector2 velocity;
        public Vector2 normalizedPosition = new Vector2(0f, 1f);
    }

    public class Mask : UIBehaviour
    {
    }

    /// <summary>Sizes for a layout group; -1 means unset, as in Unity.</summary>
    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1f;
        public float preferredHeight = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>Screen-space overlay canvas: the world position is the screen point.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }
    }
}
