public enum GameKind
{
	/// <summary>
	/// The level scene started on its own: dev.
	/// </summary>
	None,
	Campaign,
	Editor,
	RandomServerLevel
}

public enum ColorKind
{
	Random,
	Red,
	Green,
	Blue,
	Yellow,
	Purple
}

public enum ItemKind
{
	/// <summary>
	/// An empty cell.
	/// </summary>
	None,
	Normal,
	Explosive,
	Linked
}

public enum WinCondition
{
	NoWinCondition,
	Scores,
	EmptyCells
}

public enum LostCondition
{
	MovesOut,
	TimeOut,
	ManualLost
}

public enum SpellKind
{
	AddMoves,
	AdditionalBall,
	SuperAim,
	ExplosiveBall
}

public enum MusicTrackKind
{
	InGame
}

public enum WealthType
{
	LIVES,
	RUBIES
}

public enum TransactionType
{
	SpendLife,
	Cheats,
	BuySpell,
	LevelReward
}
