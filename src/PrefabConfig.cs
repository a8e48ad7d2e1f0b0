using System;
using UnityEngine;

[Serializable]
public class PrefabConfig
{
	public ItemKind kind;

	public ColorKind color;

	/// <summary>
	/// True: a free ball that flies; false: the ball that sits in a cell.
	/// </summary>
	public bool bullet;

	public GameObject prefab;
}
