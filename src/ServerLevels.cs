using UnityEngine;

public static class ServerLevels
{
	/// <summary>
	/// On a server level or an editor test, a button that leaves the level.
	/// </summary>
	public static void InGameMenu()
	{
		if ((The.gameKind == GameKind.RandomServerLevel || The.gameKind == GameKind.Editor) &&
			GUI.Button(new Rect(Screen.width - 110, 70, 100, 30), "Leave"))
		{
			ScenesLogic.QuitGame();
		}
	}
}
