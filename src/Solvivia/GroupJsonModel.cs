/*
 * Holds a group in the form the app keeps locally and writes it back to Firebase. It can be built
 * empty or from a parsed GroupFirebaseModel, taking over that model's lists. SaveToDB stamps a new
 * lastModifiedGuid, writes every field as one multi-path update under groups, then links the group
 * to the current user and to its share key.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;


namespace ZALDELIA.Solvivia
{
	public class GroupJsonModel
		: BaseJsonModel
	{
		public string lastModifiedGuid;
		public string shareKey;
		public string guid;
		public string creatorGuid;
		public List<string> userIds;
		public List<string> playerSaintGuids;
		public List<string> missionStartedGuids;
		public List<string> missionSucceededGuids;
		public List<string> missionFailedGuids;
		public string displayName;
		public string archivedDate;
		public string currentChapterName;
		public string currentMissionGuid;


		public GroupJsonModel()
		{
			userIds = new List<string>();
			playerSaintGuids = new List<string>();
			missionStartedGuids = new List<string>();
			missionSucceededGuids = new List<string>();
			missionFailedGuids = new List<string>();
		}
		/// <summary>
		/// The lists are assigned rather than copied, so this model and gfm share the same list
		/// objects; null lists are replaced with empty ones.
		/// </summary>
		public GroupJsonModel( GroupFirebaseModel gfm )
		{
			lastModifiedGuid = gfm.lastModifiedGuid;
			shareKey = gfm.shareKey;
			guid = gfm.guid;
			creatorGuid = gfm.creatorGuid;
			currentChapterName = gfm.currentChapterName;
			currentMissionGuid = gfm.currentMissionGuid;
			displayName = gfm.displayName;
			playerSaintGuids = ( gfm.playerSaintGuids != null ) ? gfm.playerSaintGuids : new List<string>();
			missionStartedGuids = ( gfm.missionStartedGuids != null ) ? gfm.missionStartedGuids : new List<string>();
			missionSucceededGuids = ( gfm.missionSucceededGuids != null ) ? gfm.missionSucceededGuids : new List<string>();
			missionFailedGuids = ( gfm.missionFailedGuids != null ) ? gfm.missionFailedGuids : new List<string>();
			userIds = ( gfm.userIds != null ) ? gfm.userIds : new List<string>();
			archivedDate = gfm.archivedDate;
		}

		public override void SaveToDB()
		{
			lastModifiedGuid = Guid.NewGuid().ToString();
			// Only userIds and playerSaintGuids are guarded here; the three mission lists must
			// already be non-null.
			if( userIds == null )
				userIds = new List<string>();
			if( playerSaintGuids == null )
				playerSaintGuids = new List<string>();

			// Keys are paths relative to groups. For example, guid g1 with userIds [u1] yields
			// g1/displayName and g1/userIds/u1 = 0. Each id becomes a key whose value 0 only marks
			// membership, the same shape FBDictToList reads back.
			Dictionary<string, object> valuesDictionary = new Dictionary<string, object>();
			valuesDictionary[string.Format("{0}/lastModifiedGuid", guid)] = lastModifiedGuid;
			valuesDictionary[string.Format("{0}/shareKey", guid)] = shareKey;
			valuesDictionary[string.Format("{0}/creatorGuid", guid)] = creatorGuid;
			valuesDictionary[string.Format("{0}/currentChapterName", guid)] = currentChapterName;
			valuesDictionary[string.Format("{0}/currentMissionGuid", guid)] = currentMissionGuid;
			foreach(string userId in userIds) {
				valuesDictionary[string.Format("{0}/userIds/{1}", guid, userId)] = 0;
			}
			foreach(string playerSaintGuid in playerSaintGuids) {
				valuesDictionary[string.Format("{0}/playerSaintGuids/{1}", guid, playerSaintGuid)] = 0;
			}
			foreach(string missionStartedGuid in missionStartedGuids) {
				valuesDictionary[string.Format("{0}/missionStartedGuids/{1}", guid, missionStartedGuid)] = 0;
			}
			foreach(string missionSucceedGuid in missionSucceededGuids) {
				valuesDictionary[string.Format("{0}/missionSucceededGuids/{1}", guid, missionSucceedGuid)] = 0;
			}
			foreach(string missionFailedGuid in missionFailedGuids) {
				valuesDictionary[string.Format("{0}/missionFailedGuids/{1}", guid, missionFailedGuid)] = 0;
			}
			valuesDictionary[string.Format("{0}/displayName", guid)] = displayName;
			valuesDictionary[string.Format("{0}/archivedDate", guid)] = archivedDate;

			// The three writes are started without awaiting, so SaveToDB returns before they
			// complete; the user link uses AppManager.CurrentUser.uid, and the share key maps back
			// to guid.
			FirebaseDatabase.DefaultInstance.GetReference("groups").UpdateChildrenAsync(valuesDictionary);
			FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("users/{0}/groupIds/{1}", AppManager.CurrentUser.uid, guid)).SetValueAsync(0);
			FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("shareKeys/{0}/groupGuid", shareKey)).SetValueAsync(guid);
		}
	}
}
