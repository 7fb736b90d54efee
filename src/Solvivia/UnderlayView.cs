/*
 * A BaseView subclass with an empty Awake and no other members.
 */
using UnityEngine;

namespace ZALDELIA.Solvivia
{
    public class UnderlayView : BaseView
    {
        public void Awake()
        {
        }
    }
}
