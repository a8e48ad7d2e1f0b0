using UnityEngine;

/// <summary>
/// The level's statistics record. There is no statistics server here, so it goes to the log.
/// </summary>
public static class LevelStat
{
	public static void CollectLevelStat(int score, int stars, string comment, bool won, bool replay, int usedBoosters)
	{
		Debug.Log("Level stat: " + The.level.Campaign + " " + The.level.Index + ", score " + score + ", stars " + stars +
			", won " + won + ", replay " + replay + ", boosters " + usedBoosters + " " + comment);
	}
}
