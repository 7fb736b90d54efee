/*
 * User record with id and email; a null groupIds argument becomes an empty list, so the field
 * starts non-null.
 */
using System.Collections.Generic;

namespace ZALDELIA.Solvivia
{
	public class UserModel
	{
		public string uid;
		public string email;
		public List<object> groupIds;

		public UserModel( string userId, string email, List<object> groupIds )
		{
			this.uid = userId;
			this.email = email;
			this.groupIds = groupIds == null ? new List<object>() : groupIds;
		}
	}
}
