/*
 * Shows the level-won popup with the current score and the stars it earns.
 */
using System;

public class WinLevelPopup : IngamePopup
{
	public static void ShowPopup(Action onClose)
	{
		int score = The.gameLogic.score;
		Show<WinLevelPopup>("Level complete! Score: " + score + ", stars: " + ProgressLogic.GetStars(The.level, score), onClose);
	}
}
