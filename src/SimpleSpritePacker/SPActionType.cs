using UnityEngine;

namespace SimpleSpritePacker {
	/// <summary>
	/// The enum defining different sprite pack action types.
	/// It is used to control log messages, and operations.
	/// </summary>
	[System.Serializable()]
	public enum SPActionType
	{
		/// <summary>
		/// Sprite_Add is 0 and Sprite_Remove is 1.
		/// </summary>
		Sprite_Add, Sprite_Remove,
	}
}
