/*
 * Presenter with no members of its own; it only derives from BasePresenter.
 */
using UnityEngine;
using UniRx;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using LitJson;

namespace ZALDELIA.Solvivia
{
	public class ProofingPresenter : BasePresenter
	{
	}
}
