/*
 * Lists the player's play groups and creates new ones. Awake wires each button to a presenter or
 * navigation call. The add button starts a coroutine that builds a group locally, then runs a
 * nested coroutine until the database reports an unused share key, and only then saves the group.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;

namespace ZALDELIA.Solvivia
{
	public class AllGroupsView : BaseView
	{
		public Button addGroupButton;
		public Button joinGroupButton;

		public ScrollRect groupsScrollRect;
		public RectTransform groupsContentNull;

		public Button backButton;
		public Button cardGalleryButton;
		public Button menuButton;

		string _generatedShareKey;
		bool _shareKeyFailed;
		
		public void Awake()
		{
			// Each path must exist under this view, since Transform.Find returns null for a
			// missing child and the chained GetComponent would then throw.
			this.addGroupButton		= this.transform.Find("Add group button")		.GetComponent<Button>();
			this.joinGroupButton	= this.transform.Find("Join group button")		.GetComponent<Button>();

			this.groupsScrollRect 	= this.transform.Find("Groups null")			.GetComponent<ScrollRect>();
			this.groupsContentNull 	= this.transform.Find("Groups null/Contents null")			.GetComponent<RectTransform>();

			this.backButton			= this.transform.Find("Back button")			.GetComponent<Button>();
			this.cardGalleryButton	= this.transform.Find("Gallery button")			.GetComponent<Button>();
			this.menuButton			= this.transform.Find("Menu button")			.GetComponent<Button>();

			this.backButton.onClick.SetListener(() =>
			{
				ViewStackManager.I.NavigateBack();
			});

			this.cardGalleryButton.onClick.SetListener(() =>
			{
				GeneralPresenter.I.PresentCardGallery();
			});

			this.menuButton.onClick.SetListener(() =>
			{
				GeneralPresenter.I.PresentAllPlayGroupsScreensMenu();
			});

			this.joinGroupButton.onClick.SetListener(() =>
			{
				PlayPresenter.I.PresentJoinGroup();
			});

			this.addGroupButton.onClick.SetListener(() =>
			{
				// Started by name, so each tap begins its own creation run.
				this.StartCoroutine("CRAddNewPlayGroup");
			});
		}

		/// <summary>
		/// The group enters the player data, groupsRC and AppManager.CurrentGroup before any key
		/// exists, so code reading those during the key search sees a group with no shareKey.
		/// </summary>
		IEnumerator CRAddNewPlayGroup()
		{
			GeneralPresenter.I.PresentOverlay("CREATING\r\nNEW GROUP");
			
			GroupJsonModel gjm = new GroupJsonModel();
			gjm.guid 				= System.Guid.NewGuid().ToString();
            gjm.creatorGuid 		= AppManager.CurrentUser.uid;
            if (!gjm.userIds.Contains(AppManager.CurrentUser.uid))
            {
                gjm.userIds.Add(AppManager.CurrentUser.uid);
            }
			gjm.displayName 		= "New Play Group";

			gjm.playerSaintGuids 	= new List<string>();

			ContentManager.I.playerDataModel.groups.Add(gjm);

			GroupRuntimeModel grm = new GroupRuntimeModel(null, gjm);
			ContentManager.I.groupsRC.Add(grm);

			AppManager.CurrentGroup = grm;

			_generatedShareKey = null;
			_shareKeyFailed = false;
			// This repeats until the database confirms a key is unused. A failed or cancelled
			// request ends it and takes the new group back out.
			while (_generatedShareKey == null && !_shareKeyFailed)
			{
				yield return this.StartCoroutine(CRGenerateSharedKey());
			}

			if (_shareKeyFailed)
			{
				ContentManager.I.playerDataModel.groups.Remove(gjm);
				ContentManager.I.groupsRC.Remove(grm);
				GeneralPresenter.I.HideOverlay();
				GeneralPresenter.I.PresentMessageOk("Create Play Group Error", "There was an error talking to the server. Please try again.");
				yield break;
			}

			// Reaching here means the loop ended with a key set, so the group always carries a key
			// the database reported free when it was checked.
			gjm.shareKey = _generatedShareKey;

			yield return new WaitForSeconds(1.0f);

			// Local player data is saved before the group is written to the database, and the
			// overlay stays up across the wait and both saves.
			ContentManager.I.SavePlayerData();

			gjm.SaveToDB();

			GeneralPresenter.I.HideOverlay();
		}

		/// <summary>
		/// Makes one key attempt from the first six hex digits of a new GUID, upper-cased, so a
		/// GUID starting 3f2a9c1e gives 3F2A9C. A value already stored at that key leaves both
		/// fields as they were, so the caller loops and tries a new key.
		/// </summary>
		IEnumerator CRGenerateSharedKey()
		{
			bool fbResponded = false;
			string shareKey = System.Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 6).ToUpper();

			FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("shareKeys/{0}/groupGuid", shareKey)).GetValueAsync().ContinueWith(task =>
			{
				if (!task.IsFaulted && !task.IsCanceled && (task.Result == null || !task.Result.Exists))
				{
					_generatedShareKey = shareKey;
				}
				_shareKeyFailed = task.IsFaulted || task.IsCanceled;
				fbResponded = true;
			});

			// The callback only sets fields, and this waits, checking fbResponded once per frame,
			// until the callback has run.
			yield return new WaitUntil(() => fbResponded);
		}
	}
}
