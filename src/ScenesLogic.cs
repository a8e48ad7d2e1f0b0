using UnityEngine;

public static class ScenesLogic
{
	/// <summary>
	/// Leaves the level for the map.
	/// </summary>
	public static void QuitGame()
	{
		Application.LoadLevel("Map");
	}
}
