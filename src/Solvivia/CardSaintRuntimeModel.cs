/*
 * Runtime wrapper for saint cards that exposes the data as CardSaintJsonModel; unlike the base
 * constructor, it copies the display name without replacing é.
 */
namespace ZALDELIA.Solvivia
{
	public class CardSaintRuntimeModel
		: CardBaseRuntimeModel
	{
		public CardSaintJsonModel SaintData { get { return (_data as CardSaintJsonModel); } }

		public CardSaintRuntimeModel()
		{

		}

		public CardSaintRuntimeModel( BaseRuntimeModel parent, CardSaintJsonModel data )
		{
			Initialize(parent);
			_data = data;
			CardId = _data.id;
			DisplayName = SaintData.displayName;
			CardType = SaintData.type;
			CardSet = SaintData.set;
			FilterName = DisplayName.ToLower();
		}
	}
}
