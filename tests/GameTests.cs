using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of the level scene, through the example's Scene and the game's own frames.
/// </summary>
public class GameTests
{
	private readonly StringWriter output = new StringWriter();

	private Scene scene;

	public GameTests()
	{
		// Redirected before the Scene is built, so nothing printed while it is set up escapes the
		// capture.
		Console.SetOut(output);
		scene = new Scene();
		// A fixed seed makes every later Random.Range call repeat its sequence on each run, which
		// the exact counts and scores below depend on.
		UnityEngine.Random.InitState(7);
	}

	private GameLogic Game
	{
		get { return scene.Game; }
	}

	private Bullet Loaded
	{
		// The bullet within 0.01 units of the weapon; First throws when none sits there.
		get { return Engine.Components<Bullet>().First(b => Vector2.Distance(b.transform.position, Game.Weapon.position) < 0.01f); }
	}

	/// <summary>
	/// The dev level's cells from rows of letters: R, G, B, Y, P normal balls, r a linked red, X explosive, . empty.
	/// </summary>
	private void Board(params string[] rows)
	{
		List<CellConfig> cells = new List<CellConfig>();
		// Rows are joined before reading, so cells run row by row; the tests alternate rows of 11
		// and 10 letters.
		foreach (char c in string.Concat(rows))
		{
			// For example 'r' gives Linked with index 1 of " RGBYP", the colour of 'R', while '.',
			// 'X' and any letter not listed give -1, which Math.Max turns into colour 0.
			cells.Add(new CellConfig
			{
				startItem = c == '.' ? ItemKind.None : c == 'X' ? ItemKind.Explosive : char.IsLower(c) ? ItemKind.Linked : ItemKind.Normal,
				startColor = (ColorKind) Math.Max(0, " RGBYP".IndexOf(char.ToUpper(c)))
			});
		}

		scene.Level.numberOfRows = rows.Length;
		scene.Level.Cells = cells.ToArray();
	}

	private void Start(GameKind kind, Progress progress = null)
	{
		The.gameKind = kind;
		The.nextLevel = scene.Level;
		The.progress = progress ?? Progress.CreateDefaultSave();
		// The settings must be in place before this frame, in which the scene's behaviours are
		// started and first updated.
		Frames(1);
	}

	private void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame();
		}
	}

	private static void MouseAt(float x, float y)
	{
		// Goes through the main camera so tests aim in world units rather than pixels.
		Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
	}

	/// <summary>
	/// Presses the left button at one world point and releases it at another.
	/// </summary>
	private void Drag(float x, float y, float toX, float toY)
	{
		MouseAt(x, y);
		Input.held.Add(KeyCode.Mouse0);
		// The first held frame sees the button go down and the second sees it held; the frame
		// after sees the release at the new point.
		Frames(2);
		MouseAt(toX, toY);
		Input.held.Remove(KeyCode.Mouse0);
		Frames(1);
	}

	private void Shoot(float x, float y)
	{
		Drag(x, y, x, y);
		// Sixty frames of 1/30 s give two seconds of game time at a time scale of 1 for the ball
		// to fly and land.
		Frames(60);
	}

	private void Keys(params KeyCode[] keys)
	{
		// Held for one frame and released for one, so each key is a single press and the next Keys
		// call can press it down again.
		Input.held.UnionWith(keys);
		Frames(1);
		Input.held.Clear();
		Frames(1);
	}

	private GameObject Ceiling
	{
		// The first BoxCollider2D found, the board object's own before its children's, in child
		// order.
		get { return Game.Board.gameObject.GetComponentInChildren<BoxCollider2D>().gameObject; }
	}

	private Cell At(int column, int row)
	{
		// Cells are indexed row first, so the arguments swap here.
		return Game.cells[row][column];
	}

	/// <summary>
	/// Lands a ball of that colour in the cell, as a bullet that hit the ball at hitColumn, hitRow would.
	/// </summary>
	private void Land(int column, int row, ColorKind color, int hitColumn, int hitRow, ItemKind kind = ItemKind.Normal)
	{
		// The target is board-relative, so the board's position is added; the hit ball's object
		// and an upward velocity are passed as a bullet's hit would pass them.
		Game.LandCandy(Game.Board.position + GameLogic.GetTargetPosition(column, row), color, kind,
			At(hitColumn, hitRow).candy.gameObject, new Vector2(0f, 1f));
	}

	[Fact]
	public void StartsTheLevelOfEachKind()
	{
		Frames(1);
		// With seed 7 the default level has 53 balls, and two bullets exist, one of them at the
		// weapon.
		Assert.Equal(53, Game.cells.Sum(row => row.Count(cell => !cell.IsEmpty())));
		Assert.Equal(2, Engine.Components<Bullet>().Count());
		Assert.NotNull(Loaded);
		Assert.True(Game.IsGamePlaying());
		Assert.Contains("[screen] Goal: 500 points", output.ToString());

		scene = new Scene();
		Start(GameKind.Campaign);
		Assert.Equal(4, The.progress.lives);
		// After 40 frames a campaign level is still not playing until its Play button is clicked.
		Frames(40);
		Assert.False(Game.IsGamePlaying());
		Assert.True(scene.Click("Play"));
		Assert.True(Game.IsGamePlaying());

		scene = new Scene();
		Progress premium = Progress.CreateDefaultSave();
		premium.premium = true;
		Start(GameKind.Campaign, premium);
		// A premium save ends with 5 lives against the plain save's 4.
		Assert.Equal(5, premium.lives);

		foreach (GameKind kind in new[] { GameKind.Editor, GameKind.RandomServerLevel })
		{
			scene = new Scene();
			Start(kind);
			Assert.True(Game.IsGamePlaying());
		}
	}

	[Fact]
	public void TheMouseAimsAndFiresOnAReleaseOverTheAimingArea()
	{
		Board("R..........");
		Frames(1);
		MouseAt(9.5f, -8f);
		Frames(1);
		float[] dots = Engine.Components<SpriteRenderer>().Where(r => r.name == "Aim").Select(r => r.transform.position.x).ToArray();
		// With the mouse far right the dots pass x 9.5 and the last comes back under 9.
		Assert.True(dots.Max() > 9.5f && dots.Last() < 9f);

		// A press in the aiming area released on the change-colour spot fires nothing.
		Drag(5f, -3f, 2f, -12.6f);
		Frames(60);
		Assert.Equal(0, (int) Game.moves);

		// Nor does a press outside the area released inside it.
		Drag(8f, -12.8f, 5f, -3f);
		Frames(60);
		Assert.Equal(0, (int) Game.moves);

		// A press and release at the same point fires, and the ball lands at column 5 of the top
		// row.
		Shoot(5f, -3f);
		Assert.Equal(1, (int) Game.moves);
		Assert.False(At(5, 0).IsEmpty());
	}

	[Fact]
	public void APressOnChangeColorSwapsTheLoadedBall()
	{
		Frames(1);
		Bullet first = Loaded;
		MouseAt(2f, -12.6f);
		// The press alone, with no release, swaps the loaded ball.
		Input.held.Add(KeyCode.Mouse0);
		Frames(1);
		Assert.NotSame(first, Loaded);
		Assert.Contains("[sound] ballSwap", output.ToString());
	}

	[Fact]
	public void ALandedBallBurnsThreeOfAColour()
	{
		Board("....RR....G");
		Frames(1);
		// Red makes three with the two at columns 4 and 5; the ball lands at 4,1 and all three
		// burn for 30.
		Loaded.Color = ColorKind.Red;
		Shoot(5f, -3f);
		Assert.True(At(4, 0).IsEmpty() && At(5, 0).IsEmpty() && At(4, 1).IsEmpty());
		Assert.Equal(30, (int) Game.score);
		Assert.Contains("[sound] chainProgress", output.ToString());
	}

	[Fact]
	public void BallsCutFromTheTopFallAndTheBoardShiftsBack()
	{
		// A top row of two reds and a green, with ten blue rows hanging from column 0, eleven rows
		// in all.
		Board(new[] { "RR........G" }.Concat(Enumerable.Range(1, 10).Select(row => row%2 == 1 ? "B........." : "B..........")).ToArray());
		Frames(1);
		Assert.Equal(3.3f, Game.Board.position.y, 3);
		GameObject hanging = At(0, 10).candy.gameObject;
		// Burning the reds takes the blue column's hold at 0,0, so it falls; after 90 frames two
		// rows remain and the board is back at y 0.
		Land(1, 1, ColorKind.Red, 1, 0);
		Frames(90);
		Assert.False(hanging.activeSelf);
		Assert.Equal(2, Game.cells.Count);
		Assert.Equal(0f, Game.Board.position.y, 3);
	}

	[Fact]
	public void OutOfMovesOffersMovesThenLosesTheLevel()
	{
		scene.Level.MoveLimit = 2;
		Board("R..........");
		Start(GameKind.Campaign);
		Frames(40);
		scene.Click("Play");
		// Green never matches the red, so both moves are spent without a burn.
		Loaded.Color = ColorKind.Green;
		Shoot(5f, -3f);
		Assert.Contains("[sound] ballsRemainingLast", output.ToString());
		Shoot(5f, -3f);
		Assert.Contains("[screen] AddMoves for 10 rubies? If not, the level is lost.", output.ToString());
		// Declining the extra moves loses the level, recorded as one failure of level (1, 1).
		Assert.True(scene.Click("No"));
		Frames(2);
		Assert.Contains("[screen] Level lost: MovesOut", output.ToString());
		Assert.Equal(1, The.progress.failures[(1, 1)]);
		Assert.True(scene.Click("OK"));
		Assert.Equal("Map", Application.loadedLevelName);

		scene = new Scene();
		scene.Level.TimeLimit = 2;
		// 70 frames make about 2.33 seconds of game time, enough to run out a TimeLimit of 2.
		Frames(70);
		Assert.Contains("[screen] Level lost: TimeOut", output.ToString());
	}

	[Fact]
	public void AWinDropsAllFiresTheFountainPlaysPinballAndSaves()
	{
		scene.Level.MoveLimit = 5;
		scene.Level.TargetScore = 30;
		scene.Level.StarScores = new[] { 10, 20, 30 };
		Board("....RR....G", "......G...");
		Start(GameKind.Campaign);
		Frames(40);
		scene.Click("Play");
		Loaded.Color = ColorKind.Red;
		Shoot(5f, -3f);
		Frames(600);
		// 30 for the burned reds plus six lots of 50 added after the win make 330, past the top
		// star score of 30.
		Assert.Equal(30 + 6*50, (int) Game.score);
		Assert.Contains("[screen] Pinball!", output.ToString());
		Assert.Contains("Level stat: 1 1, score 330, stars 3, won True, replay False", output.ToString());
		Assert.Equal(330, The.progress.bestScores[(1, 1)]);
		Assert.Equal(20, The.progress.rubies);
		Assert.True(scene.Click("OK"));
		Assert.Equal("Map", Application.loadedLevelName);

		scene = new Scene();
		scene.Level.WinCondition = WinCondition.EmptyCells;
		scene.Level.TargetEmptyCells = 11;
		Board("....RR.....");
		Frames(1);
		Assert.Contains("Cells to empty: 2", output.ToString());
		Loaded.Color = ColorKind.Red;
		Shoot(5f, -3f);
		Frames(300);
		Assert.Contains("[screen] Level complete! Score: 30, stars: 0", output.ToString());
	}

	[Fact]
	public void BoostersAreBoughtWithRubiesWhileAvailable()
	{
		Frames(1);
		scene.Click("AddMoves");
		Assert.True(scene.Click("Buy"));
		Assert.Equal(25, (int) Game.MoveLimit);
		Assert.True(IngamePopup.PopupsShown());
		Assert.True(scene.Click("No"));

		// Fifty rubies pay for exactly these five purchases; after them AdditionalBall, bought
		// twice, and SuperAim and ExplosiveBall, bought once, are no longer available.
		The.progress.rubies = 50;
		foreach (SpellKind spell in new[] { SpellKind.AddMoves, SpellKind.AdditionalBall, SpellKind.AdditionalBall, SpellKind.SuperAim, SpellKind.ExplosiveBall })
		{
			Assert.True(Game.IsSpellAvailable(spell));
			scene.Click(spell.ToString());
			Assert.True(scene.Click("Buy"));
		}

		Assert.Equal(0, The.progress.rubies);
		Assert.Equal(30, (int) Game.MoveLimit);
		// The two bullets from the start plus the two AdditionalBall purchases.
		Assert.Equal(4, Engine.Components<Bullet>().Count());
		Assert.Equal(ItemKind.Explosive, Loaded.Type);
		Assert.Single(Engine.Components<SpriteRenderer>(), r => r.name == "AimBig");
		Assert.Equal(2, The.progress.casts[SpellKind.AdditionalBall]);
		foreach (SpellKind spell in new[] { SpellKind.AdditionalBall, SpellKind.SuperAim, SpellKind.ExplosiveBall })
		{
			Assert.False(Game.IsSpellAvailable(spell));
		}

		Frames(1);
		scene.Click("SuperAim");
		// SuperAim is no longer available, so clicking it opens no popup.
		Assert.False(IngamePopup.PopupsShown());
	}

	[Fact]
	public void TheBotShootsIntoTheCellItChose()
	{
		// The only cell beside a red ball is a pocket that no shot reaches.
		Board("GR.RG......", "GGGG......");
		Frames(1);
		Loaded.Color = ColorKind.Red;
		GlobalSetup.bot = true;
		Frames(60);
		// The bot logs its choice on a line starting "Best move" with the cell in parentheses; for
		// "Best move (3, 1)" the split gives "3" and " 1", read as column 3 and row 1.
		string move = output.ToString().Split('\n').First(line => line.StartsWith("Best move"));
		int[] cell = move.Split('(', ',', ')').Skip(1).Take(2).Select(int.Parse).ToArray();
		Assert.False(At(cell[0], cell[1]).IsEmpty());
		Assert.Equal(1, (int) Game.moves);
	}

	[Fact]
	public void CheatKeysWorkOnceCheatsAreOn()
	{
		Frames(1);
		// F8 gives no rubies while cheats are off.
		Keys(KeyCode.F8);
		Assert.Equal(0, The.progress.rubies);
		// Utils.GetKeyDown asks for Ctrl and Shift held exactly as given, so all three keys go
		// down in one frame.
		Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.C);
		Assert.True(GlobalSetup.cheats);
		Keys(KeyCode.KeypadPlus);
		Assert.Equal(1.5f, Time.timeScale);
		Keys(KeyCode.F8);
		Keys(KeyCode.F9);
		Keys(KeyCode.F10);
		Keys(KeyCode.F7);
		Assert.Equal(1000, The.progress.rubies);
		Assert.Equal(3, Engine.Components<Bullet>().Count());
		Assert.Equal(ItemKind.Explosive, Loaded.Type);
		Assert.Single(Engine.Components<SpriteRenderer>(), r => r.name == "AimBig");
		Keys(KeyCode.B);
		Assert.True(GlobalSetup.bot);
		Keys(KeyCode.F11);
		// With a time scale of 1.5 each of these frames advances game time by 1/30 × 1.5 = 0.05 s.
		Frames(600);
		Assert.Contains("[screen] Level complete! Score: 500", output.ToString());

		scene = new Scene();
		GlobalSetup.cheats = GlobalSetup.bot = true;
		Frames(1);
		// With the bot on, Ctrl+F11 loses the level instead of winning it.
		Keys(KeyCode.LeftControl, KeyCode.F11);
		Frames(60);
		Assert.Contains("[screen] Level lost: ManualLost", output.ToString());
	}

	[Fact]
	public void APopupPausesTheGame()
	{
		// A long limit keeps the level running while the popup is up.
		scene.Level.TimeLimit = 100;
		Frames(10);
		scene.Click("AddMoves");
		Frames(1);
		float passed = Game.passedTime;
		Frames(30);
		Assert.True(Game.Paused);
		// While the popup pauses the game, passedTime does not move.
		Assert.Equal(passed, (float) Game.passedTime);
		scene.Click("No");
		Frames(1);
		Assert.False(Game.Paused);
		Assert.True(Game.passedTime > passed);
	}

	[Fact]
	public void TheInGameMenuOfServerAndEditorLevelsLeavesTheLevel()
	{
		Frames(1);
		// GUI.buttons holds only the labels drawn in the last frame, and the default level draws
		// no Leave.
		Assert.False(GUI.buttons.ContainsKey("Leave"));
		scene = new Scene();
		Start(GameKind.RandomServerLevel);
		Frames(1);
		Assert.True(scene.Click("Leave"));
		Assert.Equal("Map", Application.loadedLevelName);
	}

	[Fact]
	public void ALevelFailedBeforeGetsMoreMoves()
	{
		Progress progress = Progress.CreateDefaultSave();
		progress.failures[(1, 1)] = 2;
		Start(GameKind.Campaign, progress);
		// Two recorded failures raise the move limit to 30; nine would raise a limit of 25 to 37.
		Assert.Equal(30, (int) Game.MoveLimit);
		Assert.Equal(0, (int) Game.TimeLimit);
		progress.failures[(1, 1)] = 9;
		Assert.Equal(37, GlobalLogic.GetLimitUsingDynamicDifficulty(scene.Level, 25));
	}

	[Fact]
	public void ComboPointsGrowAndDoubleFromTheFifthUntilAShotBurnsNothing()
	{
		Board("RR.GG.BB.YY", "....PP....");
		Frames(1);
		Land(3, 1, ColorKind.Purple, 4, 1);
		Land(2, 0, ColorKind.Red, 1, 0);
		Land(5, 0, ColorKind.Green, 4, 0);
		Land(8, 0, ColorKind.Blue, 7, 0);
		// Each burn in an unbroken chain scores 15 more than the one before: 30 + 45 + 60 + 75 =
		// 210.
		Assert.Equal(30 + 45 + 60 + 75, (int) Game.score);
		Assert.DoesNotContain("SetDoubleScoreMode", output.ToString());
		Land(8, 1, ColorKind.Yellow, 9, 0);
		// The fifth burn counts double, adding 3 × 30 × 2 = 180 for 390.
		Assert.Equal(210 + 3*30*2, (int) Game.score);
		// A red landed against the ceiling burns nothing, which ends the chain and the double
		// mode.
		Game.LandCandy(Game.Board.position, ColorKind.Red, ItemKind.Normal, Ceiling, new Vector2(0f, 1f));
		Assert.Contains("ClearDoubleScoreMode", output.ToString());
		Assert.Contains("[sound] chainEnded", output.ToString());
	}

	[Fact]
	public void ABallHittingATakenCellLandsInTheNearestFreeNeighbour()
	{
		Board("....RG.....");
		Frames(1);
		// Aimed at the taken cell 5,0, the blue ball goes to the free cell 5,1.
		Game.LandCandy(new Vector3(5.3f, -0.3f), ColorKind.Blue, ItemKind.Normal, At(5, 0).candy.gameObject, new Vector2(0f, 1f));
		Assert.Equal(ColorKind.Blue, At(5, 1).candy.GetColor());
		// Near (4, 0.4), with 4,0 taken by the red, the nearest free cell is 4,1.
		Game.LandCandy(new Vector3(4f, 0.4f), ColorKind.Blue, ItemKind.Normal, Ceiling, new Vector2(0f, 1f));
		Assert.Equal(ColorKind.Blue, At(4, 1).candy.GetColor());
	}

	[Fact]
	public void AnExplosiveBurnsTwoRingsAndLinkedBallsOfABurnedColourBurnTogether()
	{
		Board("GGGGGGGGGGG", "GGGGGGGGGG", "GGGGGGGGGGG", "GGGGGGGGGG");
		Frames(1);
		// Landing at 5,4, the blast clears 5,3 and the row-2 cells 4,2, 5,2 and 6,2, but 5,1,
		// three rings out, stays.
		Land(5, 4, ColorKind.Random, 5, 3, ItemKind.Explosive);
		Assert.True(At(5, 2).IsEmpty() && At(4, 2).IsEmpty() && At(6, 2).IsEmpty() && At(5, 3).IsEmpty());
		Assert.False(At(5, 1).IsEmpty());

		scene = new Scene();
		Board("rRR.....G.r");
		Frames(1);
		// Burning the reds at 1,0 and 2,0 with the new one also burns the linked reds at 0,0 and
		// 10,0, far apart as they are, while the green at 8,0 stays.
		Land(3, 0, ColorKind.Red, 2, 0);
		Assert.True(At(0, 0).IsEmpty() && At(10, 0).IsEmpty());
		Assert.False(At(8, 0).IsEmpty());
	}
}
