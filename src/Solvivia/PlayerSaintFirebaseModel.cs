/*
 * Builds a player saint from a Firebase snapshot, with the snapshot key as guid and each field
 * filled from the child with the matching key; other keys are ignored. PlayerSaintJsonModel takes
 * this model in its constructor.
 */
using System.Collections.Generic;
using Firebase.Database;


namespace ZALDELIA.Solvivia
{
	public class PlayerSaintFirebaseModel
		: BaseFirebaseModel
	{
		public string lastModifiedGuid;
		public string creatorGuid;
		public string playGroupGuid;
		public string displayName;
		public string playerSaintGuid;
		public string saintCardId;
		public string archivedDate;

		public Dictionary<string, string> cardGuids;


		public PlayerSaintFirebaseModel( DataSnapshot ds )
		{
			guid = ds.Key;
			foreach(DataSnapshot d in ds.Children) {
				if(d.Key == "lastModifiedGuid") {
					lastModifiedGuid = (string)d.Value;
				} else if(d.Key == "creatorGuid") {
					creatorGuid = (string)d.Value;
				} else if(d.Key == "playGroupGuid") {
					playGroupGuid = (string)d.Value;
				} else if(d.Key == "displayName") {
					displayName = (string)d.Value;
				} else if(d.Key == "playerSaintGuid") {
					playerSaintGuid = (string)d.Value;
				} else if(d.Key == "saintCardId") {
					saintCardId = (string)d.Value;
				} else if(d.Key == "archivedDate") {
					archivedDate = (string)d.Value;
				} else if(d.Key == "cards") {
					// The cards child maps card keys to values, each turned into a string; when
					// the child is absent, the dictionary is empty rather than null.
					cardGuids = FBDictToCardsDict(d.Value);
				}
			}
            
			if( cardGuids == null ) {
				cardGuids = new Dictionary<string, string>();
			}
		}
	}
}
