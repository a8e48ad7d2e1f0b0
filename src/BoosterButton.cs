using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One per spell: enabled while the game is played and the spell is available; a click offers to buy it.
/// </summary>
public class BoosterButton : MonoBehaviour
{
	private static List<BoosterButton> buttons = new List<BoosterButton>();

	public SpellKind spell;

	private bool available;

	public static void UpdateBoosterButton(SpellKind spell)
	{
		foreach (BoosterButton button in buttons)
		{
			if (button != null && button.spell == spell)
			{
				button.Refresh();
			}
		}
	}

	private void Awake()
	{
		buttons.Add(this);
	}

	private void Refresh()
	{
		available = The.gameLogic.IsGamePlaying() && The.gameLogic.IsSpellAvailable(spell);
	}

	private void Update()
	{
		Refresh();
	}

	private void OnGUI()
	{
		GUI.enabled = available;
		if (GUI.Button(new Rect(5 + 148*(int) spell, Screen.height - 50, 140, 40), spell.ToString()))
		{
			BuySpellPopup.ShowPopup(spell, false, null);
		}

		GUI.enabled = true;
	}
}
