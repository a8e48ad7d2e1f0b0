using UnityEngine;

public static class GlobalLogic
{
	/// <summary>
	/// A level failed before is eased: its limit grows by a tenth for each recorded failure, up to half
	/// again.
	/// </summary>
	public static int GetLimitUsingDynamicDifficulty(LevelConfig level, int limit)
	{
		int failures;
		The.progress.failures.TryGetValue((level.Campaign, level.Index), out failures);
		return limit + limit*Mathf.Min(failures, 5)/10;
	}

	public static void UpdateTimesFailed()
	{
		int failures;
		The.progress.failures.TryGetValue((The.level.Campaign, The.level.Index), out failures);
		The.progress.failures[(The.level.Campaign, The.level.Index)] = failures + 1;
	}

	/// <summary>
	/// Ctrl+Shift+C switches the cheats; with cheats on, B switches the bot.
	/// </summary>
	public static void Cheats()
	{
		if (Utils.GetKeyDown(KeyCode.C, true, true))
		{
			GlobalSetup.cheats = !GlobalSetup.cheats;
			Debug.Log("Cheats: " + GlobalSetup.cheats);
		}

		if (GlobalSetup.cheats && Utils.GetKeyDown(KeyCode.B))
		{
			GlobalSetup.bot = !GlobalSetup.bot;
			Debug.Log("Bot: " + GlobalSetup.bot);
		}
	}
}
