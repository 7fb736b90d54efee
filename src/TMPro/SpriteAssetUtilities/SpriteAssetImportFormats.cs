/*
 * Enumerates sprite asset import formats with explicit values; None is zero.
 */
namespace TMPro.SpriteAssetUtilities
{
    public enum SpriteAssetImportFormats
    {
        None = 0,
        TexturePacker = 1
    }
}
