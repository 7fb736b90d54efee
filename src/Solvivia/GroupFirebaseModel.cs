/*
 * Builds a group from a Firebase snapshot: the snapshot key becomes guid, each known child key
 * fills the matching field, and unknown keys are ignored. Id sets are stored in the database as
 * maps whose keys are the ids, so only the keys are kept. Lists absent from the snapshot end up
 * empty rather than null, so GroupJsonModel and GroupRuntimeModel can use them directly.
 */
using System.Collections.Generic;
using Firebase.Database;

namespace ZALDELIA.Solvivia
{
	public class GroupFirebaseModel
		: BaseFirebaseModel
	{
		public string lastModifiedGuid;
		public string shareKey;
		public string creatorGuid;
		public string currentChapterName;
		public string currentMissionGuid;
		public string displayName;
		public string archivedDate;
		public List<string> playerSaintGuids;
		public List<string> userIds;
		public List<string> missionStartedGuids;
		public List<string> missionSucceededGuids;
		public List<string> missionFailedGuids;


		public GroupFirebaseModel( DataSnapshot ds )
		{
			guid = ds.Key;
			foreach(DataSnapshot d in ds.Children) {
				// Scalar children are cast straight to string, so a non-string value throws
				// InvalidCastException.
				if(d.Key == "lastModifiedGuid")
					lastModifiedGuid = (string)d.Value;
				else if(d.Key == "shareKey")
					shareKey = (string)d.Value;
				else if(d.Key == "creatorGuid")
					creatorGuid = (string)d.Value;
				else if(d.Key == "currentChapterName")
					currentChapterName = (string)d.Value;
				else if(d.Key == "currentMissionGuid")
					currentMissionGuid = (string)d.Value;
				else if(d.Key == "displayName")
					displayName = (string)d.Value;
				else if(d.Key == "playerSaintGuids")
					playerSaintGuids = FBDictToList(d.Value);
				else if(d.Key == "userIds")
					userIds = FBDictToList(d.Value);
				else if(d.Key == "missionStartedGuids")
					missionStartedGuids = FBDictToList(d.Value);
				else if(d.Key == "missionSucceededGuids")
					missionSucceededGuids = FBDictToList(d.Value);
				else if(d.Key == "missionFailedGuids")
					missionFailedGuids = FBDictToList(d.Value);
				else if(d.Key == "archivedDate")
					archivedDate = (string)d.Value;
                
			}

			// Firebase keeps no empty maps, so a group with no saints or missions has no such
			// child and its list is created here.
			if( playerSaintGuids == null )
				playerSaintGuids = new List<string>();
			if( userIds == null )
				userIds = new List<string>();
			if( missionStartedGuids == null )
				missionStartedGuids = new List<string>();
			if( missionSucceededGuids == null )
				missionSucceededGuids = new List<string>();
			if( missionFailedGuids == null )
				missionFailedGuids = new List<string>();
		}
	}
}
