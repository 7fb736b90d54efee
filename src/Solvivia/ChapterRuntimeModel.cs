/*
 * Wraps chapter data and loads the chapter image from persistent storage as a sprite.
 */
using System.IO;
using UnityEngine;

namespace ZALDELIA.Solvivia
{
	public class ChapterRuntimeModel
	: BaseRuntimeModel
	{
		public string DisplayName { get; protected set; }
		public ChapterJsonModel ChapterData { get { return (_data as ChapterJsonModel); } }

		public ChapterRuntimeModel( BaseJsonModel data )
		{
			_data = data;
			DisplayName = ChapterData.displayName;
		}

		public Sprite GetImageSprite()
		{
			string filepath = string.Format("{0}/Images/{1}.png", Application.persistentDataPath, ChapterData.chapterImage);
			// A missing or unreadable file is logged and gives null; LoadImage resizes the texture
			// to match the file, while the sprite rect stays 512 by 277, pivoted at top centre.
			try {
				Texture2D tex = new Texture2D(512, 277);
				tex.LoadImage( File.ReadAllBytes(filepath) );
				return Sprite.Create( tex, new Rect(0, 0, 512, 277), new Vector2(0.5f, 1.0f) );
			} catch {
				Debug.LogErrorFormat("Error trying to load chapter image: {0}", filepath);
				return null;
			}
		}
	}
}
