/*
 * Chapter data: a display name and the image file name without its .png extension.
 */
namespace ZALDELIA.Solvivia
{
	public class ChapterJsonModel
	: BaseJsonModel
	{
		public string displayName;
		public string chapterImage;
	}
}
