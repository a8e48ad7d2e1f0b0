/*
 * A shared prefab list; GetPrefab searches it from the end, so the latest added wins.
 */
using System.Collections.Generic;

public static class PrefabLibrary
{
	internal static List<PrefabConfig> prefabs = new List<PrefabConfig>();

	public static void Add(List<PrefabConfig> configs)
	{
		prefabs.AddRange(configs);
	}
}
