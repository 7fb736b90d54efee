/*
 * Enumerates display layouts from Default at zero to Unchosen at four.
 */
using UnityEngine;

namespace ZALDELIA {
    public enum DisplayType {
        Default,
        Landscape,
        Portrait,
        PortraitLarge,
        Unchosen
    }
}
