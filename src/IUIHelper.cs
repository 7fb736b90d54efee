/*
 * Declares one contract: implementers receive an integer size through SetSize.
 */
using UnityEngine;

namespace ZALDELIA {
    public interface IUIHelper {
        void SetSize(int size);
    }
}
