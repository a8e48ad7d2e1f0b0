using UnityEngine;

/// <summary>
/// Lives and rubies of The.progress.
/// </summary>
public static class Wealth
{
	public static bool IsPremiumAccount()
	{
		return The.progress.premium;
	}

	public static int Get(WealthType type)
	{
		return type == WealthType.LIVES ? The.progress.lives : The.progress.rubies;
	}

	public static void Add(WealthType type, int amount, TransactionType transaction)
	{
		if (type == WealthType.LIVES)
		{
			The.progress.lives += amount;
		}
		else
		{
			The.progress.rubies += amount;
		}

		Debug.Log(transaction + ": " + amount + " " + type + ", now " + Get(type));
	}

	/// <summary>
	/// False, and nothing taken, when there is not enough.
	/// </summary>
	public static bool Consume(WealthType type, int amount, TransactionType transaction)
	{
		if (Get(type) < amount)
		{
			return false;
		}

		Add(type, -amount, transaction);
		return true;
	}
}
