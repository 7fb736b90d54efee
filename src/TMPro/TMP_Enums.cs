/*
 * Declares shared TextMesh Pro types: small enums for caret, masking, tags, alignment, sorting and
 * texture mapping; interfaces for text elements and tweened values; and field-only structs that
 * hold page, sprite and tag-attribute data as indices, lengths, hash codes and metrics. None of
 * these types has a method body. They only carry values for the code that uses them.
 */
namespace TMPro {
    public enum CaretPosition
    {
        None,
        Left,
        Right
    }

    public enum Compute_DistanceTransform_EventTypes
    {
        Processing,
        Completed
    }

    public interface ITextElement
    {
        UnityEngine.Material sharedMaterial { get; }

        void Rebuild(UnityEngine.UI.CanvasUpdate update);

        int GetInstanceID();
    }

    /// <summary>
    /// Internal, so only types in the same assembly can implement it.
    /// </summary>
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }

    public enum MaskingOffsetMode
    {
        Percentage,
        Pixel
    }

    public enum MaskingTypes
    {
        MaskOff,
        MaskHard,
        MaskSoft
    }

    [System.Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;

        public TMP_FontAsset italicTypeface;
    }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;

        public int lastCharacterIndex;

        public float ascender;

        public float baseLine;

        public float descender;
    }

    public struct TMP_SpriteInfo
    {
        public int spriteIndex;

        public int characterIndex;

        public int vertexIndex;
    }

    public enum TMP_TextElementType
    {
        Character,
        Sprite
    }

    /// <summary>
    /// The nonzero values are distinct single bits: 1, 2 and 4.
    /// </summary>
    public enum TagType
    {
        None = 0,
        NumericalValue = 1,
        StringValue = 2,
        ColorValue = 4
    }

    public enum TagUnits
    {
        Pixels,
        FontUnits,
        Percentage
    }

    public enum TextRenderFlags
    {
        /// <summary>
        /// DontRender is 0, and Render is 255, which has all eight low bits set.
        /// </summary>
        DontRender = 0,
        Render = 255
    }

    public enum TextureMappingOptions
    {
        Character,
        Line,
        Paragraph,
        MatchAspect
    }

    public enum VertexSortingOrder
    {
        Normal,
        Reverse
    }

    /// <summary>
    /// Each vertical value is one bit from 256 to 8192, above every horizontal value, so one of
    /// each can be summed without losing either; Center 2 plus Middle 512 gives 514.
    /// </summary>
    public enum _VerticalAlignmentOptions
    {
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        Baseline = 2048,
        Geometry = 4096,
        Capline = 8192
    }

    /// <summary>
    /// Each horizontal value is one bit from 1 to 32, all below 256.
    /// </summary>
    public enum _HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32
    }

    /// <summary>
    /// Locates an attribute in text by start index and length, with an int hash code.
    /// </summary>
    public struct TagAttribute
    {
        public int startIndex;

        public int length;

        public int hashCode;
    }

    /// <summary>
    /// Holds an attribute's name hash and, for its value, the kind, the start, the length and a
    /// hash.
    /// </summary>
    public struct XML_TagAttribute
    {
        public int nameHashCode;

        public TagType valueType;

        public int valueStartIndex;

        public int valueLength;

        public int valueHashCode;
    }
}
