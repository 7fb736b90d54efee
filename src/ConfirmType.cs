/*
 * Enumerates four confirm choices; YesNo is first, so it is the default.
 */
namespace ZALDELIA {
    public enum ConfirmType {
        YesNo,
        YesNoCancel,
        OkCancel,
        Ok
    }
}
