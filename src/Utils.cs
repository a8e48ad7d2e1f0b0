using UnityEngine;

public static class Utils
{
	/// <summary>
	/// The key went down in this frame with shift and ctrl held exactly as asked.
	/// </summary>
	public static bool GetKeyDown(KeyCode key, bool shift = false, bool ctrl = false)
	{
		return Input.GetKeyDown(key) && shift == (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) &&
			ctrl == (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
	}

	public static void SetTimeScale(float scale)
	{
		Time.timeScale = scale;
		Debug.Log("Time scale: " + scale);
	}
}
