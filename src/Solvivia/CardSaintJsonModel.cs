/*
 * Extends card data with fields used only by saint cards, such as omens and handSize.
 */
namespace ZALDELIA.Solvivia
{
	public class CardSaintJsonModel
		: CardJsonModel
	{
		public string concept;
		public string top;
		public string right;
		public string bottom;
		public string left;
		public string skills;
		public int omens;
		public int handSize;
	}
}
