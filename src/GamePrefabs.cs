using UnityEngine;

public class GamePrefabs : MonoBehaviour
{
	public static GamePrefabs instance;

	public GameObject Aim;

	public GameObject AimBig;

	/// <summary>
	/// One bullet prefab per ColorKind value
	/// </summary>
	public GameObject[] Bullet;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// The prefab added last for that kind, colour and bullet flag; a prefab of colour Random serves every
	/// colour.
	/// </summary>
	public GameObject GetPrefab(ItemKind kind, ColorKind color, bool bullet)
	{
		PrefabConfig config = PrefabLibrary.prefabs.FindLast(
			c => c.kind == kind && c.bullet == bullet && (c.color == color || c.color == ColorKind.Random));
		return config == null ? null : config.prefab;
	}
}
