using System;
using UnityEngine;

/// <summary>
/// The level's HUD: the goal, score, moves left, the goal's progress, and the clock of a timed level.
/// </summary>
public class GameGui : GuiBase
{
	public static GameGui instance;

	internal string goal;

	private string status;

	private bool pinball;

	private void Awake()
	{
		instance = this;
	}

	public void SetWinCondition(WinCondition condition)
	{
		switch (condition)
		{
			case WinCondition.Scores:
				goal = "Goal: " + The.level.TargetScore + " points";
				break;
			case WinCondition.EmptyCells:
				goal = "Goal: empty " + The.level.TargetEmptyCells + " top cells";
				break;
			default:
				goal = "Goal: none";
				break;
		}

		Sync();
	}

	public void Sync()
	{
		GameLogic game = The.gameLogic;
		status = "Score: " + game.score + "  Moves: " + (game.MoveLimit - game.moves);
		if (The.level.WinCondition == WinCondition.EmptyCells)
		{
			status += "  Cells to empty: " + Math.Max(game.GetLeftEmptyCells(), 0);
		}

		if (game.TimeLimit > 0)
		{
			status += "  Time: " + Math.Ceiling(game.TimeLimit - game.passedTime);
		}
	}

	public void StartPinball()
	{
		pinball = true;
	}

	public void SyncStarCount(Cell cell)
	{
		Sync();
	}

	/// <summary>
	/// The clock of a timed level runs while the game is played and not paused.
	/// </summary>
	private void Update()
	{
		GameLogic game = The.gameLogic;
		if (game.TimeLimit > 0 && game.IsGamePlaying() && !game.Paused)
		{
			game.passedTime += Time.deltaTime;
			Sync();
			if (game.passedTime >= game.TimeLimit)
			{
				game.Lose(LostCondition.TimeOut);
			}
		}
	}

	private void OnGUI()
	{
		GUI.Label(new Rect(10, 10, 400, 20), goal);
		GUI.Label(new Rect(10, 30, 400, 20), status);
		if (pinball)
		{
			GUI.Label(new Rect(10, 50, 400, 20), "Pinball!");
		}

		// On an EmptyCells level a star marks each top-row ball.
		if (The.level.WinCondition == WinCondition.EmptyCells)
		{
			foreach (Cell cell in The.gameLogic.GetLeftEmptyCellsList())
			{
				if (!cell.IsEmpty())
				{
					DrawText(cell.globalPosition, "*");
				}
			}
		}

		DrawFloatingTexts();
	}
}
