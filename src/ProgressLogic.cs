public static class ProgressLogic
{
	public static int GetStars(LevelConfig level, int score)
	{
		int stars = 0;
		foreach (int starScore in level.StarScores)
		{
			if (score >= starScore)
			{
				stars++;
			}
		}

		return stars;
	}

	/// <summary>
	/// The stars of the level's saved best score.
	/// </summary>
	public static int GetStars(LevelConfig level)
	{
		int best;
		return The.progress.bestScores.TryGetValue((level.Campaign, level.Index), out best) ? GetStars(level, best) : 0;
	}
}
