/*
 * A board slot at a column and row that may hold one ball. It finds its level config by counting
 * cells row by row, places balls from the prefabs at its board position, and keeps GameLogic's
 * per-colour ball counts up to date.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cell
{
	public int column;

	public int row;

	public CandyObject candy;

	public Cell(int column, int row)
	{
		this.column = column;
		this.row = row;
	}

	/// <summary>
	/// This cell's config in the level; an empty one past the level's rows.
	/// </summary>
	public CellConfig CellConfig
	{
		get
		{
			// The cells before this one are summed row by row. For example, column 8 of row 3
			// gives 8 + 11 + 10 + 11 = 40.
			int index = column;
			for (int i = 0; i < row; i++)
			{
				index += LevelConfig.GetNumberOfColumnsForRow(i);
			}

			// A row past numberOfRows, or an index past the array, gets a new empty CellConfig
			// instead of an out-of-range read.
			return row < The.level.numberOfRows && index < The.level.Cells.Length ? The.level.Cells[index] : new CellConfig();
		}
	}

	public Vector3 localPosition
	{
		get { return GameLogic.GetTargetPosition(column, row); }
	}

	public Vector2 globalPosition
	{
		get { return The.gameLogic.Board.position + localPosition; }
	}

	public bool IsEmpty()
	{
		return candy == null;
	}

	public void FillCandy(ItemKind kind, ColorKind color)
	{
		if (kind == ItemKind.None)
		{
			return;
		}

		// Only Normal and Linked balls get a random colour; an Explosive ball keeps Random, which
		// matches its single Random prefab.
		if (color == ColorKind.Random && (kind == ItemKind.Normal || kind == ItemKind.Linked))
		{
			color = The.gameLogic.GetRandomColor();
		}

		GameObject ball = The.gameLogic.AddChild(GamePrefabs.instance.GetPrefab(kind, color, false), localPosition);
		candy = ball.GetComponent<CandyObject>();
		candy.Cell = this;
		// Only coloured balls are counted by colour, the same test LeaveCell uses to take the
		// count back.
		if (candy is BaseColorCandy)
		{
			The.gameLogic.IncBallsByColor(candy.GetColor());
		}
	}

	/// <summary>
	/// For the bot: how many same-coloured balls a ball put here would join.
	/// </summary>
	public int GetEstimatedScore(ColorKind color)
	{
		// Seeding processed with this cell keeps the search from counting the cell itself.
		HashSet<Cell> processed = new HashSet<Cell> { this };
		HashSet<Cell> fits = new HashSet<Cell>();
		The.gameLogic.ForEachNeighbour(this, delegate(Cell x) { The.gameLogic.CalculateColors(color, x, processed, fits); });
		return fits.Count;
	}

	public override string ToString()
	{
		return "(" + column + ", " + row + ")";
	}
}
