using System;
using System.Collections;
using UnityEngine;

public static class UIUtils
{
	/// <summary>
	/// Runs the action once, that long after.
	/// </summary>
	public static void SetTimeout(Action action, int milliseconds)
	{
		The.gameLogic.StartCoroutine(RunAfter(action, milliseconds/1000f));
	}

	private static IEnumerator RunAfter(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}
}
