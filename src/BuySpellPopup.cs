/*
 * Popup that offers a spell for rubies, with Buy and No buttons.
 */
using System;
using UnityEngine;

public class BuySpellPopup : IngamePopup
{
	/// <summary>
	/// Rubies; every spell costs the same.
	/// </summary>
	private const int Price = 10;

	private const int MovesToAdd = 5;

	private SpellKind spell;

	/// <summary>
	/// lastChance: refusing loses the level.
	/// </summary>
	public static void ShowPopup(SpellKind spell, bool lastChance, Action onClose)
	{
		BuySpellPopup popup = Show<BuySpellPopup>(spell + " for " + Price + " rubies?" +
			(lastChance ? " If not, the level is lost." : string.Empty), onClose);
		popup.spell = spell;
		popup.buttons = new[] { "Buy", "No" };
	}

	/// <summary>
	/// Returns true to close the popup; false keeps it open.
	/// </summary>
	protected override bool OnButton(string label)
	{
		if (label == "No")
		{
			return true;
		}

		// When rubies are short, nothing is cast and false is returned, so the popup stays open
		// until No is clicked.
		if (!Wealth.Consume(WealthType.RUBIES, Price, TransactionType.BuySpell))
		{
			Debug.Log("Not enough rubies for " + spell);
			return false;
		}

		GameLogic game = The.gameLogic;
		// Before the switch applies its effect, the cast is counted and the booster use is
		// recorded.
		game.CastBooster(spell);
		game.OnUsedBooster();
		switch (spell)
		{
			case SpellKind.AddMoves:
				game.BoosterAddMoves(MovesToAdd);
				break;
			case SpellKind.AdditionalBall:
				game.BoosterAddBall();
				break;
			case SpellKind.SuperAim:
				game.BoosterAddSuperAim();
				break;
			// Covers ExplosiveBall and any spell not named above.
			default:
				game.BoosterAddExplosiveBall();
				break;
		}

		// Refreshes this spell's buttons at once rather than waiting for their next Update.
		BoosterButton.UpdateBoosterButton(spell);
		return true;
	}
}
