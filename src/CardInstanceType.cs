/*
 * Enumerates card instance modes; None is first, so it is the default.
 */
namespace ZALDELIA {
    public enum CardInstanceType {
        None,
        Collection,
        SelectingOther,
        SelectingDeckCard,
        Proofing
    }
}
