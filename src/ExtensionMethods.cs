/*
 * Holds string and model extensions used by the list rows: ProcessInlineIcons turns double-bracket
 * tokens in card text into TextMeshPro sprite tags, and Package finds the PackageModel that
 * ContentManager maps to a chapter's display name. Both are static and rely on shared state only
 * through ContentManager.I.
 */
using System.ComponentModel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace ZALDELIA
{
	namespace Solvivia
	{
		public static class ExtensionMethods
		{
			/// <summary>
			/// A null value throws on Contains; text without "[[" is returned unchanged without
			/// running the replacement chain.
			/// </summary>
			public static string ProcessInlineIcons(this string value)
			{
				if (!value.Contains("[["))
					return value;

				// Each token ends in "]]", so a shorter token such as [[TARGET_ANY]] can never
				// match inside [[TARGET_ANYALL]], and the order of these calls does not change the
				// result. Tokens not listed stay as literal text. Some icons are wrapped in a
				// white color tag and the directional target icons are not, so they keep the
				// surrounding text color. Example: "[[MIND]] Mind X" becomes the white mind sprite
				// tag followed by " Mind X".
				return value.Replace("[[BODY]]", "<color=white><sprite name=\"spr inline icon body\"></color>")
				.Replace("[[SOUL]]", "<color=white><sprite name=\"spr inline icon soul\"></color>")
				.Replace("[[MIND]]", "<color=white><sprite name=\"spr inline icon mind\"></color>")
				.Replace("[[RAGE]]", "<color=white><sprite name=\"spr inline icon rage\"></color>")
				.Replace("[[OMEN]]", "<color=white><sprite name=\"spr inline icon omen\"></color>")
				.Replace("[[HANDSIZE]]", "<color=white><sprite name=\"spr inline icon hand size\"></color>")
				.Replace("[[TARGET_YOU]]", "<color=white><sprite name=\"spr inline icon targetold you\"></color>")
				.Replace("[[TARGET_ANOTHERSAINTYOURNEXUS]]", "<color=white><sprite name=\"spr inline icon targetold another saint your nexus\"></color>")
				.Replace("[[TARGET_ASAINTYOURNEXUS]]", "<color=white><sprite name=\"spr inline icon targetold any saint your nexus\"></color>")
				.Replace("[[TARGET_SAINTLEFTRIGHT]]", "<color=white><sprite name=\"spr inline icon targetold saint left right\"></color>")
				.Replace("[[TARGET_ANYONESAINT]]", "<color=white><sprite name=\"spr inline icon targetold any one saint\"></color>")
				.Replace("[[TARGET_ALLSAINTSINDIRECTION]]", "<color=white><sprite name=\"spr inline icon targetold all saints in direction\"></color>")
				.Replace("[[TARGET_ACTIVESAINT]]", "<color=white><sprite name=\"spr inline icon targetold active saint\"></color>")
				.Replace("[[TARGET_SAINTINDIRECTIONSLOTTED]]", "<color=white><sprite name=\"spr inline icon targetold saint in direction slotted\"></color>")
				.Replace("[[TARGET_ANY]]", "<sprite name=\"spr inline icon target any\">")
				.Replace("[[TARGET_ANYALL]]", "<sprite name=\"spr inline icon target anyall\">")
				.Replace("[[TARGET_DOWN]]", "<sprite name=\"spr inline icon target down\">")
				.Replace("[[TARGET_UPDOWN]]", "<sprite name=\"spr inline icon target updown\">")
				.Replace("[[TARGET_UP]]", "<sprite name=\"spr inline icon target up\">")
				.Replace("[[TARGET_UPDOWNALL]]", "<sprite name=\"spr inline icon target updownall\">")
				.Replace("[[TARGET_HALO]]", "<sprite name=\"spr inline icon target halo\">")
				.Replace("[[TARGET_UPALL]]", "<sprite name=\"spr inline icon target upall\">")
				.Replace("[[TARGET_LEFT]]", "<sprite name=\"spr inline icon target left\">")
				.Replace("[[TARGET_RIGHT]]", "<sprite name=\"spr inline icon target right\">")
				.Replace("[[TARGET_LEFTRIGHT]]", "<sprite name=\"spr inline icon target leftright\">")
				.Replace("[[TARGET_ACTIVE]]", "<sprite name=\"spr inline icon target active\">")
				.Replace("[[TARGET_LEFTSIDE]]", "<sprite name=\"spr inline icon target leftside\">")
				.Replace("[[TARGET_RIGHTSIDE]]", "<sprite name=\"spr inline icon target rightside\">")
				.Replace("[[TARGET_UPSIDE]]", "<sprite name=\"spr inline icon target upside\">")
				.Replace("[[TARGET_DOWNSIDE]]", "<sprite name=\"spr inline icon target downside\">")
				.Replace("[[THREAT]]", "<color=white><sprite name=\"spr inline icon threat\"></color>")
				.Replace("[[TRUETHREAT]]", "<color=white><sprite name=\"spr inline icon true threat\"></color>")
				.Replace("[[ALPHA]]", "<color=white><sprite name=\"spr inline icon alpha\"></color>")
				.Replace("[[ENHANCED]]", "<color=white><sprite name=\"spr inline icon enhanced\"></color>");
			}

			/// <summary>
			/// Returns null both for a null chapter and for a display name with no entry in
			/// ContentManager's map, so callers must check the result.
			/// </summary>
			public static PackageModel Package(this ChapterRuntimeModel value)
			{
				if (value == null) return null;
				return ContentManager.I.chapterNameToPackageModels.ContainsKey(value.DisplayName) ? ContentManager.I.chapterNameToPackageModels[value.DisplayName] : null;
			}
		}
	}
}
