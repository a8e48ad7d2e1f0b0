/*
 * Maps a ball colour to its draw colour; Purple draws as magenta, and Random or any other value
 * draws as white.
 */
using UnityEngine;

public static class EnumHelper
{
	public static Color GetColor(ColorKind color)
	{
		switch (color)
		{
			case ColorKind.Red:
				return Color.red;
			case ColorKind.Green:
				return Color.green;
			case ColorKind.Blue:
				return Color.blue;
			case ColorKind.Yellow:
				return Color.yellow;
			case ColorKind.Purple:
				return Color.magenta;
			default:
				return Color.white;
		}
	}
}
