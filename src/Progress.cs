using System.Collections.Generic;

/// <summary>
/// The player's save. Levels are keyed by (Campaign, Index).
/// </summary>
public class Progress
{
	public int lives;

	public int rubies;

	/// <summary>
	/// A purchase: nothing in the game sets it.
	/// </summary>
	public bool premium;

	public Dictionary<(int, int), int> bestScores = new Dictionary<(int, int), int>();

	public Dictionary<(int, int), int> failures = new Dictionary<(int, int), int>();

	public Dictionary<SpellKind, int> casts = new Dictionary<SpellKind, int>();

	/// <summary>
	/// A new player's save: a few lives, no rubies, nothing completed.
	/// </summary>
	public static Progress CreateDefaultSave()
	{
		Progress progress = new Progress();
		progress.lives = 5;
		return progress;
	}

	public bool IsLevelCompleted(LevelConfig level)
	{
		return bestScores.ContainsKey((level.Campaign, level.Index));
	}

	/// <summary>
	/// Keeps the best score.
	/// </summary>
	public void SetLevelCompleted(int campaign, int index, int score)
	{
		int best;
		if (!bestScores.TryGetValue((campaign, index), out best) || best < score)
		{
			bestScores[(campaign, index)] = score;
		}
	}

	public void CastBooster(SpellKind spell)
	{
		int count;
		casts.TryGetValue(spell, out count);
		casts[spell] = count + 1;
	}

	/// <summary>
	/// The level's reward in rubies, on a first completion only.
	/// </summary>
	public static void ApplyReward(LevelConfig level, bool justCompleted)
	{
		if (justCompleted)
		{
			Wealth.Add(WealthType.RUBIES, level.Reward, TransactionType.LevelReward);
		}
	}
}
