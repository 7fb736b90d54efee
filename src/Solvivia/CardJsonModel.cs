/*
 * Holds one card's fields as loaded from content data. The constructor sets every string field to
 * empty, so code such as the image path checks, which call Contains or IsNullOrEmpty on them,
 * never meets a null in a new model.
 */
namespace ZALDELIA.Solvivia
{
	public class CardJsonModel : BaseJsonModel
	{
		public string displayName;
		public string set;
		public string type;
		public string subtype;
		public string checkType;
		public string fragmentTitle;
		public string ignore;
		public string overrideId;
		public string overrideDisplayName;
		public string overrideCardImageFilename;
		public string overrideMissionImageFilename;

		public CardJsonModel()
		{
			displayName = string.Empty;
			set = string.Empty;
			type = string.Empty;
			subtype = string.Empty;
			checkType = string.Empty;
			fragmentTitle = string.Empty;
			ignore = string.Empty;
			overrideId = string.Empty;
			overrideDisplayName = string.Empty;
			overrideCardImageFilename = string.Empty;
			overrideMissionImageFilename = string.Empty;
		}
	}
}
