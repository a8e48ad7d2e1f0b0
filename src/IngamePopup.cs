using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base of the popups. A shown popup pauses the game until the last one closes; a button closes it
/// and calls the popup's callback.
/// </summary>
public class IngamePopup : MonoBehaviour
{
	private static List<IngamePopup> shown = new List<IngamePopup>();

	protected string[] buttons = { "OK" };

	private string message;

	private Action onClose;

	public static bool PopupsShown()
	{
		shown.RemoveAll(popup => popup == null);
		return shown.Count > 0;
	}

	protected static T Show<T>(string message, Action onClose) where T : IngamePopup, new()
	{
		T popup = new GameObject(typeof(T).Name).AddComponent<T>();
		popup.message = message;
		popup.onClose = onClose;
		shown.Add(popup);
		GameLogic.Pause();
		return popup;
	}

	/// <summary>
	/// True: the button closes the popup.
	/// </summary>
	protected virtual bool OnButton(string label)
	{
		return true;
	}

	private void OnGUI()
	{
		GUI.Box(new Rect(50, 250, Screen.width - 100, 200), message);
		for (int i = 0; i < buttons.Length; i++)
		{
			if (GUI.Button(new Rect(70 + 160*i, 380, 150, 50), buttons[i]) && OnButton(buttons[i]))
			{
				Destroy(gameObject);
				if (!PopupsShown())
				{
					GameLogic.Unpause();
				}

				if (onClose != null)
				{
					onClose();
				}

				return;
			}
		}
	}
}
