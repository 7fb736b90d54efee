/*
 * View with an empty Awake that adds nothing to BaseView.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZALDELIA.Solvivia
{
	public class AuthorizingView : BaseView
	{
		public void Awake()
		{
		}
	}
}
