/*
 * Holds the game's sound clips and publishes the most recently awoken instance through a static
 * field for other code to reach.
 */
using UnityEngine;

public class SoundFxManager : MonoBehaviour
{
	public static SoundFxManager instance;

	public AudioClip gameStart;

	public AudioClip gameLost;

	public AudioClip gameWin;

	public AudioClip chainProgress;

	public AudioClip chainEnded;

	public AudioClip pinballStart;

	public AudioClip ballsRemaining5;

	public AudioClip ballsRemainingLast;

	public AudioClip ballSwap;

	private void Awake()
	{
		instance = this;
	}
}
