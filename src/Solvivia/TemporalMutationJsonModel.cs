/*
 * Data for one temporal mutation, tied to a single date and a base mission id; the constructor
 * sets all strings empty so none start null.
 */
namespace ZALDELIA.Solvivia
{
	public class TemporalMutationJsonModel
	: BaseJsonModel
	{
		public string date;
		public string trigger1;
		public string trigger2;
		public string specialOccasion;
		public string body;
		public string displayName;
		public string baseMissionId;

		public TemporalMutationJsonModel()
		{
			date = string.Empty;
			trigger1 = string.Empty;
			trigger2 = string.Empty;
			specialOccasion = string.Empty;
			body = string.Empty;
			displayName = string.Empty;
			baseMissionId = string.Empty;
		}
	}
}
