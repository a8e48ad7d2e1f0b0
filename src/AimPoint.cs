/*
 * Holds one aim marker's object and renderer; CheckEnabled shows or hides the object.
 */
using UnityEngine;

public class AimPoint
{
	public GameObject aim;

	public SpriteRenderer renderer;

	public bool enabled;

	public void CheckEnabled()
	{
		aim.SetActive(enabled);
	}
}
