/*
 * Holds a player saint locally and writes it back to Firebase. SaveToDB stamps a new
 * lastModifiedGuid, writes all fields and cards as one multi-path update under saints, then
 * records the saint's guid in both its group's and its creator's playerSaintGuids.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;

namespace ZALDELIA.Solvivia
{
	public class PlayerSaintJsonModel
		: BaseJsonModel
	{
		public string lastModifiedGuid;
		public string guid;
		public string creatorGuid;
		public string playGroupGuid;
		public string saintCardId;
		public Dictionary<string, string> cardGuids;
		public string displayName;
		public string archivedDate;


		public PlayerSaintJsonModel() 
		{
			cardGuids = new Dictionary<string, string>();
		}
		/// <summary>
		/// cardGuids is shared with psfm rather than copied.
		/// </summary>
		public PlayerSaintJsonModel( PlayerSaintFirebaseModel psfm )
		{
			lastModifiedGuid = psfm.lastModifiedGuid;
			guid = psfm.guid;
			creatorGuid = psfm.creatorGuid;
			playGroupGuid = psfm.playGroupGuid;
			saintCardId = psfm.saintCardId;
			displayName = psfm.displayName;
			archivedDate = psfm.archivedDate;
			cardGuids = ( psfm.cardGuids != null ) ? psfm.cardGuids : new Dictionary<string, string>();
		}

		public override void SaveToDB()
		{
			lastModifiedGuid = Guid.NewGuid().ToString();
			if( cardGuids == null )
				cardGuids = new Dictionary<string, string>();

			Dictionary<string, object> valuesDictionary = new Dictionary<string, object>();
			valuesDictionary[string.Format("{0}/lastModifiedGuid", guid)] = lastModifiedGuid;
			valuesDictionary[string.Format("{0}/creatorGuid", guid)] = creatorGuid;
			valuesDictionary[string.Format("{0}/playGroupGuid", guid)] = playGroupGuid;
			valuesDictionary[string.Format("{0}/saintCardId", guid)] = saintCardId;
			valuesDictionary[string.Format("{0}/displayName", guid)] = displayName;
			valuesDictionary[string.Format("{0}/archivedDate", guid)] = archivedDate;
			// Each card becomes its own path; for example, guid s1 with card key c1 gives
			// s1/cards/c1 holding the stored string, which FBDictToCardsDict reads back.
			foreach(string cardKey in cardGuids.Keys) {
				valuesDictionary[string.Format("{0}/cards/{1}", guid, cardKey)] = cardGuids[cardKey];
			}
            
			FirebaseDatabase.DefaultInstance.GetReference("saints").UpdateChildrenAsync(valuesDictionary);
			// Both links use the value 0 as a membership marker and run unawaited; the user link
			// uses creatorGuid, not the signed-in user.
			FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("groups/{0}/playerSaintGuids/{1}", playGroupGuid, guid)).SetValueAsync(0);
			FirebaseDatabase.DefaultInstance.RootReference.Child(string.Format("users/{0}/playerSaintGuids/{1}", creatorGuid, guid)).SetValueAsync(0);
		}
	}
}
