/*
 * A BaseView subclass with only an empty constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZALDELIA.Solvivia
{
    public class CardProofingView : BaseView
    {
        public CardProofingView()
        {
        }
    }
}
