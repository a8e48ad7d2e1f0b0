/*
 * Keeps a shared list of short-lived floating score labels and draws them, or any text, at world
 * points on the screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuiBase : MonoBehaviour
{
	private static List<FloatingText> texts = new List<FloatingText>();

	/// <summary>
	/// "+10" ("+10 x2" when doubled) in the ball's colour at that world point for about a second.
	/// </summary>
	public static void SpawnColoredText(Vector3 position, int points, int colorIndex, int multiplier)
	{
		FloatingText text = new FloatingText();
		text.position = position;
		// For example, points 10 with multiplier 2 reads "+10 x2"; with multiplier 1 or less it
		// reads "+10".
		text.text = "+" + points + (multiplier > 1 ? " x" + multiplier : string.Empty);
		text.color = EnumHelper.GetColor((ColorKind) colorIndex);
		text.until = Time.time + 1f;
		texts.Add(text);
	}

	protected static void DrawText(Vector3 position, string text)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(position);
		// Screen y counts from the bottom and GUI y from the top, so y is flipped; the 40 by 20
		// label is centred on the point.
		GUI.Label(new Rect(screen.x - 20, Screen.height - screen.y - 10, 40, 20), text);
	}

	protected static void DrawFloatingTexts()
	{
		// Expired texts are dropped before drawing, so a label shows until one second after it was
		// spawned.
		texts.RemoveAll(text => text.until < Time.time);
		foreach (FloatingText text in texts)
		{
			GUI.color = text.color;
			DrawText(text.position, text.text);
		}

		// Restores white so later GUI calls are not tinted by the last text's colour.
		GUI.color = Color.white;
	}

	private class FloatingText
	{
		public Vector3 position;

		public string text;

		public Color color;

		public float until;
	}
}
