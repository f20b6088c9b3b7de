/*
 * Border line styles for rich text, with explicit codes; None is -1, so 0 means SingleThick and
 * not the absence of a border.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	public enum BorderType
	{
		None = -1,
		SingleThick = 0,
		DoubleThick = 1,
		Shadow = 2,
		Double = 3,
		Dot = 4,
		Dash = 5,
		Hair = 6,
		DashSm = 7,
		DotDash = 8,
		DotDotDash = 9,
		Triple = 10,
		ThickThinSm = 11,
		ThinThickSm = 12,
		ThinThickThinSm = 13,
		ThickThinMe = 14,
		ThinThickMe = 15,
		ThinThickThinMe = 16,
		ThickThinLg = 17,
		ThinThickLg = 18,
		ThinThickThinLg = 19,
		Wavy = 20,
		DoubleWavy = 21,
		DashDotStr = 22,
		Emboss = 23,
		Engrave = 24
	}
}
