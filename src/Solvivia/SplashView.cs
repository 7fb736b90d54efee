/*
 * A view that adds nothing to BaseView; its Awake is empty.
 */
using UnityEngine;

namespace ZALDELIA.Solvivia
{
    public class SplashView : BaseView
    {

        public void Awake()
        {
        }
    }
}
