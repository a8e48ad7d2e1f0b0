using System;
using UnityEngine;

/// <summary>
/// The data of a level prefab.
/// </summary>
public class LevelConfig : MonoBehaviour
{
	public int Campaign;

	public int Index;

	public int numberOfRows;

	public int numberOfColours;

	public int MoveLimit;

	/// <summary>
	/// Seconds, 0 for none
	/// </summary>
	public int TimeLimit;

	public WinCondition WinCondition;

	public int TargetScore;

	public int TargetEmptyCells;

	/// <summary>
	/// The scores for one, two and three stars
	/// </summary>
	public int[] StarScores = new int[3];

	/// <summary>
	/// Rubies for the first completion
	/// </summary>
	public int Reward;

	/// <summary>
	/// The cells, row after row
	/// </summary>
	public CellConfig[] Cells = new CellConfig[0];

	/// <summary>
	/// Odd rows sit half a cell to the right, so even rows hold one cell more.
	/// </summary>
	public static int GetNumberOfColumnsForRow(int row)
	{
		return row%2 == 0 ? 11 : 10;
	}

	public void Check()
	{
		int colours = Enum.GetValues(typeof(ColorKind)).Length - CellConfig.ColorOffset;
		if (numberOfColours > colours)
		{
			Debug.LogError("Level " + Campaign + " " + Index + " has " + numberOfColours + " colours of " + colours);
		}

		int cellCount = 0;
		for (int row = 0; row < numberOfRows; row++)
		{
			cellCount += GetNumberOfColumnsForRow(row);
		}

		if (Cells.Length < cellCount)
		{
			Debug.LogError("Level " + Campaign + " " + Index + " has " + Cells.Length + " cells for " + numberOfRows + " rows");
		}
	}
}
