/*
 * Builds a user from a Firebase snapshot: guid comes from the key, along with userName, and group
 * and saint ids are taken from the keys of their maps. Lists absent from the snapshot stay null.
 */
using System.Collections.Generic;
using Firebase.Database;

namespace ZALDELIA.Solvivia
{
	public class UserFirebaseModel
		: BaseFirebaseModel
	{
		public string userName;
		public List<string> groupIds;
		public List<string> playerSaintGuids;


		public UserFirebaseModel( DataSnapshot ds )
		{
			guid = ds.Key;
			foreach(DataSnapshot d in ds.Children) {
				if(d.Key == "userName")
					userName = (string)d.Value;
				else if(d.Key == "groupIds")
					groupIds = FBDictToList(d.Value);
				else if(d.Key == "playerSaintGuids")
					playerSaintGuids = FBDictToList(d.Value);
			}
		}
	}
}
