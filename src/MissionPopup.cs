/*
 * The level's intro popup, showing the goal and move limit, with one Play button whose close calls
 * onPlay.
 */
using System;

public class MissionPopup : IngamePopup
{
	public static void ShowPopup(LevelConfig level, Action onPlay)
	{
		MissionPopup popup = Show<MissionPopup>("Level " + level.Campaign + "-" + level.Index + ". " + GameGui.instance.goal +
			" in " + The.gameLogic.MoveLimit + " moves", onPlay);
		popup.buttons = new[] { "Play" };
	}
}
