/*
 * Logs a track change; the same track is logged again only on a restart.
 */
using UnityEngine;

public static class Music
{
	private static MusicTrackKind? playing;

	public static void Play(MusicTrackKind track, bool restart)
	{
		if (track != playing || restart)
		{
			playing = track;
			Debug.Log("Music: " + track);
		}
	}
}
