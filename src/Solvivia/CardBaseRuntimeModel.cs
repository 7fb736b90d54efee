/*
 * Wraps a card's JSON data for runtime use, copying its display fields out and deriving its image
 * paths. CardIDStr normalizes BaseID into a four-digit id that keys the content manager's image
 * path lookup. FrontImageFilePath uses that id unless the data overrides the image, and
 * BackImageFilePath derives the reverse side from the front path. SetCardModel swaps in new data
 * after construction.
 */
using System.Linq;
using UnityEngine;


namespace ZALDELIA.Solvivia
{
	public class CardBaseRuntimeModel
		: BaseRuntimeModel
	{
		private string _cardIDStr;

		public PlayerSaintRuntimeModel PlayerSaint { get; protected set; }
		public string Guid { get; set; }
		public string CardId { get; protected set; }
		public string DisplayName { get; protected set; }
		public string FilterName { get; protected set; }
		public string CardType { get; protected set; }
		public string CardSet { get; protected set; }

		/// <summary>
		/// Computed once and cached in _cardIDStr. Example: BaseID "12a" keeps its trailing letter
		/// "a", and its digits "12" become "0012a"; a BaseID whose fifth character is '_' is used
		/// unchanged. BaseID must be non-empty, since its last character is read.
		/// </summary>
		public string CardIDStr {
			get {
				if(_cardIDStr == null) {
					if(BaseID.Length >= 5 && BaseID[4] == '_') { // must be a fragment card
						_cardIDStr = BaseID;
					} else {
						string end = string.Empty;
						if(char.IsLetter(BaseID[BaseID.Length - 1])) {
							end = BaseID[BaseID.Length - 1].ToString();
						}
						string num = new string(BaseID.Where(char.IsNumber).ToArray());
						int numInt = -1;
						int.TryParse(num, out numInt);
						if(numInt == -1) {
							Debug.LogErrorFormat("Couldn't process id str for BaseID: {0}", BaseID);
							_cardIDStr = "0000" + end;
						}
						_cardIDStr = numInt.ToString("0000") + end;
					}
				}
				return _cardIDStr;
			}
		}
		public CardJsonModel CardData {
			get { return (_data as CardJsonModel); }
		}
		public string FrontImageFilePath {
			get {
				// An override filename takes priority; slashes become spaces so the name stays a
				// single file inside the Images folder.
				if(!string.IsNullOrEmpty(CardData.overrideCardImageFilename)) {
					string filename = CardData.overrideCardImageFilename.Replace("/", " ");
					return string.Format("{0}/Images/{1}.png", Application.persistentDataPath, filename);
				} else {
					string path = string.Empty;
					ContentManager.I.cardIdToImageFilePath.TryGetValue(CardIDStr, out path);
					return path;
				}
			}
		}
		public string BackImageFilePath {
			get {
				if(!string.IsNullOrEmpty(CardData.overrideCardImageFilename)) {
					return null;
				}
				if(FrontImageFilePath == null) {
					return null;
				}
				// Mission cards, judged by either type or subtype, have no back image.
				if(CardType.Contains("Mission") || CardData.subtype.Contains("Mission")) {
					return null;
				}
				// Replace swaps every occurrence in the whole path, e.g. .../Front_0012.png
				// becomes .../Back_0012.png; Doom and Hope files point at each other.
				if(FrontImageFilePath.Contains("Front_")) { // Non-oblivion cards like doom/hope and threats
					return FrontImageFilePath.Replace("Front", "Back");
				} else if(FrontImageFilePath.Contains("Doom_")) {
					return FrontImageFilePath.Replace("Doom", "Hope");
				} else if(FrontImageFilePath.Contains("Hope_")) {
					return FrontImageFilePath.Replace("Hope", "Doom");
				}
				return null;
			}
		}

		public CardBaseRuntimeModel()
		{

		}

		public CardBaseRuntimeModel( BaseRuntimeModel parent, BaseJsonModel data )
		{
			Initialize(parent);
			_data = data;
			CardId = _data.id;
			DisplayName = CardData.displayName;

			//Test for character error that sometimes pops up in raw data
			if( DisplayName.Contains("é")){
				DisplayName = DisplayName.Replace("é", "e");
			}
			FilterName = DisplayName.ToLower();
			CardType = CardData.type;
			CardSet = CardData.set;
		}

		public static CardBaseRuntimeModel GetCardForPlayerSaint( PlayerSaintRuntimeModel psrm, BaseJsonModel data, string guid )
		{
			// The card gets no parent; it is tied to its owner through PlayerSaint and Guid
			// instead.
			CardBaseRuntimeModel cbrm = new CardBaseRuntimeModel(null, data);
			cbrm.PlayerSaint = psrm;
			cbrm.Guid = guid;

			return cbrm;
		}

		public void SetCardModel( BaseJsonModel data )
		{
			_data = data;
			CardId = _data.id;
			DisplayName = CardData.displayName;

			//Test for character error that sometimes pops up in raw data
			if (DisplayName.Contains("é"))
			{
				DisplayName = DisplayName.Replace("é", "e");
			}
			FilterName = DisplayName.ToLower();
			CardType = CardData.type;
			CardSet = CardData.set;
		}
	}
}
