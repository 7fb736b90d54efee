/*
 * Holds one content package: a display name, an image, and its card data in one list per card
 * category, plus allCardJsonModels and allIds. The constructor starts every string empty and every
 * list empty, so the model can be filled by appending without any null checks.
 */
using System.Collections.Generic;

namespace ZALDELIA.Solvivia
{
	public class PackageModel
	{
		public string displayName;
		public string image;

		public List<CardJsonModel> allCardJsonModels;
		public List<string> allIds;
		/// <summary>
		/// Saint cards use CardSaintJsonModel so their saint-only fields are kept; every other
		/// category holds plain CardJsonModel entries.
		/// </summary>
		public List<CardSaintJsonModel> cardSaintJsonModels;
		public List<CardJsonModel> cardFleetingFragmentJsonModels;
		public List<CardJsonModel> cardDeathJsonModels;
		public List<CardJsonModel> cardStructureJsonModels;
		public List<CardJsonModel> cardNexusJsonModels;
		public List<CardJsonModel> cardMutationJsonModels;
		public List<CardJsonModel> cardSymptomJsonModels;
		public List<CardJsonModel> cardOmenJsonModels;
		public List<CardJsonModel> cardGiftJsonModels;
		public List<CardJsonModel> cardThreatJsonModels;
		public List<CardJsonModel> cardTrueThreatJsonModels;
		public List<CardJsonModel> cardMissionJsonModels;
		public List<CardJsonModel> cardFragmentJsonModels;

		public PackageModel()
		{
			displayName = string.Empty;
			image = string.Empty;
			allCardJsonModels = new List<CardJsonModel>();
			allIds = new List<string>();
			cardSaintJsonModels = new List<CardSaintJsonModel>();
			cardFleetingFragmentJsonModels = new List<CardJsonModel>();
			cardDeathJsonModels = new List<CardJsonModel>();
			cardStructureJsonModels = new List<CardJsonModel>();
			cardNexusJsonModels = new List<CardJsonModel>();
			cardMutationJsonModels = new List<CardJsonModel>();
			cardSymptomJsonModels = new List<CardJsonModel>();
			cardOmenJsonModels = new List<CardJsonModel>();
			cardGiftJsonModels = new List<CardJsonModel>();
			cardThreatJsonModels = new List<CardJsonModel>();
			cardTrueThreatJsonModels = new List<CardJsonModel>();
			cardMissionJsonModels = new List<CardJsonModel>();
			cardFragmentJsonModels = new List<CardJsonModel>();
		}
	}
}
