using UnityEngine;

/// <summary>
/// Starts the level scene: dotnet run --project example [campaign|editor|server]. The game's bot plays,
/// each popup's button is clicked, and the run ends when the game leaves the level.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Scene scene = new Scene();
		string kind = args.Length > 0 ? args[0] : string.Empty;
		The.gameKind = kind == "campaign" ? GameKind.Campaign : kind == "editor" ? GameKind.Editor :
			kind == "server" ? GameKind.RandomServerLevel : GameKind.None;
		if (The.gameKind != GameKind.None)
		{
			// As the map hands it over: the level and the player's save
			The.nextLevel = scene.Level;
			The.progress = Progress.CreateDefaultSave();
		}

		GlobalSetup.bot = true;
		for (int frame = 0; frame < 100000 && Application.loadedLevelName == null; frame++)
		{
			if (!scene.Click("Play") && !scene.Click("OK") && !scene.Click("No"))
			{
				Engine.Frame();
			}
		}
	}
}
