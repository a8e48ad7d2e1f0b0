// Stand-in for the NGUI plug-in's NGUITools (not the plug-in itself): only SetActive.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject gameObject, bool state)
	{
		gameObject.SetActive(state);
	}
}
