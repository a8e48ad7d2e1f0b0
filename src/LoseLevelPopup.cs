/*
 * A popup that names the lost condition and offers the base class's OK button.
 */
using System;

public class LoseLevelPopup : IngamePopup
{
	public static void ShowPopup(LostCondition condition, Action onClose)
	{
		Show<LoseLevelPopup>("Level lost: " + condition, onClose);
	}
}
