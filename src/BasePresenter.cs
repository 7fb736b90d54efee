/*
 * Base presenter component that requires a CanvasGroup; InitializeViews is an empty overridable
 * hook.
 */
using UniRx;
using ZALDELIA;
using UnityEngine;

namespace ZALDELIA
{
    [RequireComponent(typeof(CanvasGroup))]
    public class BasePresenter : MonoBehaviour
    {
        public virtual void InitializeViews()
        {
        }
    }
}
