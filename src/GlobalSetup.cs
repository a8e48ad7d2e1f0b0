using UnityEngine;

public static class GlobalSetup
{
	public static bool bot;

	public static bool cheats;

	/// <summary>
	/// Logs an error for each layer that the game uses and the project settings lack.
	/// </summary>
	public static void CheckProjectSettings()
	{
		foreach (string layer in new[] { "Candy", "Ceil" })
		{
			if (LayerMask.NameToLayer(layer) < 0)
			{
				Debug.LogError("The project settings lack the layer " + layer);
			}
		}
	}
}
