/*
 * A player's stored data: a name plus their groups and player saints, with both lists starting
 * empty.
 */
using System.Collections.Generic;

namespace ZALDELIA.Solvivia
{
	public class PlayerDataModel
	{
		public string playerName;
		public List<GroupJsonModel> groups;
		public List<PlayerSaintJsonModel> playerSaints;

		public PlayerDataModel()
		{
			groups = new List<GroupJsonModel>();
			playerSaints = new List<PlayerSaintJsonModel>();
		}
	}
}
