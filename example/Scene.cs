/*
 * Builds in code the level scene as the engine would load it: camera, board, colliders, sound
 * manager, ball prefabs, HUD, booster buttons, the DevLevel config and a GameLogic wired to all of
 * them. The constructor resets the engine and the global flags before anything else, so callers
 * set the game kind and the bot only after constructing. Every ball prefab made by Ball is
 * recorded in prefabConfig, which GameLogic receives. Click then drives the drawn GUI buttons the
 * way a mouse would.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The engine's part: what the level scene holds, built as Unity would load it, with blank art. The board
/// has one unit a cell, the weapon below it, and the spares at its lower left.
/// </summary>
public class Scene
{
	/// <summary>
	/// The DevLevel prefab, also what the map hands in as The.nextLevel
	/// </summary>
	public readonly LevelConfig Level;

	public readonly GameLogic Game;

	/// <summary>
	/// Every prefab Ball makes, in creation order.
	/// </summary>
	private readonly List<PrefabConfig> prefabConfig = new List<PrefabConfig>();

	public Scene()
	{
		Engine.Reset();
		The.gameKind = GameKind.None;
		GlobalSetup.bot = GlobalSetup.cheats = false;
		// With this list, "Candy" is layer 8 and "Ceil" is layer 9; Bullet lands only on colliders
		// in those two layers.
		LayerMask.layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Candy", "Ceil" };
		Object("Main Camera", 5f, -5f, -10f).AddComponent<Camera>().orthographicSize = 8f;
		Transform board = Object("Board", 0f, 0f).transform;
		// Parented to the board, so its position is board-local; the wide ceiling collider stops a
		// bullet that reaches the top with nothing to hit.
		GameObject ceil = Object("Ceil", 5f, 1f, 0f, board);
		ceil.layer = LayerMask.NameToLayer("Ceil");
		ceil.AddComponent<BoxCollider2D>().size = new Vector2(13f, 1f);
		Object("BoardCollider", 5f, -4f, -1f).AddComponent<BoxCollider>().size = new Vector3(11.5f, 10f, 1f);
		Object("AimingCollider", 5f, -5.5f).AddComponent<BoxCollider>().size = new Vector3(11.5f, 13f, 1f);
		Object("ChangeColor", 1.9f, -12.6f).AddComponent<BoxCollider>().size = new Vector3(3f, 1f, 1f);
		SoundFxManager sounds = Object("SoundFxManager", 0f, 0f).AddComponent<SoundFxManager>();
		// Fills each public AudioClip field with a blank clip named after the field, so every
		// sound the game plays has a clip.
		foreach (FieldInfo field in typeof(SoundFxManager).GetFields())
		{
			if (field.FieldType == typeof(AudioClip))
			{
				field.SetValue(sounds, new AudioClip { name = field.Name });
			}
		}

		GamePrefabs prefabs = Object("GamePrefabs", 0f, 0f).AddComponent<GamePrefabs>();
		prefabs.Aim = Sprite(Engine.Prefab("Aim"), Color.white);
		prefabs.AimBig = Sprite(Engine.Prefab("AimBig"), Color.white);
		// Indexed by (int) ColorKind: Red through Purple fill slots 1 to 5, and slot 0 (Random)
		// stays null.
		prefabs.Bullet = new GameObject[6];
		for (ColorKind color = ColorKind.Red; color <= ColorKind.Purple; color++)
		{
			Ball(ItemKind.Normal, color, false);
			Ball(ItemKind.Linked, color, false);
			prefabs.Bullet[(int) color] = Ball(ItemKind.Normal, color, true);
		}

		// A single Explosive prefab of colour Random, plus its bullet form, serves every colour,
		// since GetPrefab accepts a Random prefab for any colour.
		Ball(ItemKind.Explosive, ColorKind.Random, false);
		Ball(ItemKind.Explosive, ColorKind.Random, true);
		Object("GameGui", 0f, 0f).AddComponent<GameGui>();
		for (SpellKind spell = SpellKind.AddMoves; spell <= SpellKind.ExplosiveBall; spell++)
		{
			Object("Booster " + spell, 0f, 0f).AddComponent<BoosterButton>().spell = spell;
		}

		Level = Engine.Prefab("DevLevel").AddComponent<LevelConfig>();
		Level.Campaign = 1;
		Level.Index = 1;
		Level.numberOfRows = 5;
		Level.numberOfColours = 4;
		Level.MoveLimit = 25;
		Level.WinCondition = WinCondition.Scores;
		Level.TargetScore = 500;
		Level.StarScores = new[] { 500, 550, 600 };
		Level.Reward = 20;
		// Five rows alternate 11 and 10 cells: 11 + 10 + 11 + 10 + 11 = 53.
		Level.Cells = new CellConfig[53];
		for (int i = 0; i < Level.Cells.Length; i++)
		{
			Level.Cells[i] = new CellConfig { startItem = ItemKind.Normal };
		}

		// Both cells share one CellConfig instance. Index 2 is row 0, column 2, and index 40 is
		// row 3, column 8 (40 - 11 - 10 - 11 = 8).
		Level.Cells[2] = Level.Cells[40] = new CellConfig { startItem = ItemKind.Linked, startColor = ColorKind.Red };
		// Index 27 is row 2, column 6 (27 - 11 - 10).
		Level.Cells[27].startItem = ItemKind.Explosive;
		Game = Object("GameLogic", 0f, 0f).AddComponent<GameLogic>();
		Game.DevLevel = Level;
		Game.Board = board;
		Game.prefabConfig = prefabConfig;
		Game.Weapon = Object("Weapon", 5f, -11f).transform;
		Game.BulletSpawn = Object("BulletSpawn", 5f, -11f).transform;
		Game.SpareBullet = Object("SpareBullet", 0.5f, -12.7f).transform;
		Game.LeftBorder = Object("LeftBorder", -0.65f, -5f).transform;
		Game.RightBorder = Object("RightBorder", 10.65f, -5f).transform;
		// Tall, thin borders on both sides of the board.
		Game.LeftBorder.localScale = Game.RightBorder.localScale = new Vector3(0.5f, 20f, 1f);
		Game.BottomBorder = Object("BottomBorder", 5f, -13.5f).transform;
		Game.BottomBorder.localScale = new Vector3(12f, 1f, 1f);
		Game.PinballCameraPlace = Object("PinballCameraPlace", 5f, -10f, -10f).transform;
		Game.PinballSpawnPoints = new[] { Object("PinballSpawn", 2f, -14f).transform, Object("PinballSpawn", 8f, -14f).transform };
		foreach (Transform spawnPoint in Game.PinballSpawnPoints)
		{
			spawnPoint.gameObject.AddComponent<CircleCollider2D>();
		}

		Game.pinballBounds = Object("PinballBounds", 5f, -14f).AddComponent<CircleCollider2D>();
		Game.pinballBounds.radius = 6f;
	}

	/// <summary>
	/// Clicks the button with that label where the screen drew it in the last frame, a frame down and a frame
	/// up; false when none was drawn.
	/// </summary>
	public bool Click(string label)
	{
		Rect rect;
		if (!GUI.buttons.TryGetValue(label, out rect))
		{
			return false;
		}

		// GUI rects count y from the top and the mouse counts it from the bottom, so the centre's
		// y is flipped against the screen height.
		Input.mousePosition = new Vector3(rect.center.x, Screen.height - rect.center.y);
		Input.held.Add(KeyCode.Mouse0);
		Engine.Frame();
		Input.held.Remove(KeyCode.Mouse0);
		Engine.Frame();
		return true;
	}

	private static GameObject Object(string name, float x, float y, float z = 0f, Transform parent = null)
	{
		GameObject gameObject = new GameObject(name);
		// The parent is set before localPosition, so x, y and z are taken relative to the parent
		// when one is given.
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = new Vector3(x, y, z);
		return gameObject;
	}

	private static GameObject Sprite(GameObject gameObject, Color color)
	{
		gameObject.AddComponent<SpriteRenderer>().color = color;
		return gameObject;
	}

	/// <summary>
	/// A ball prefab: a free one that flies (bullet) or one that sits in a cell, listed in prefabConfig.
	/// </summary>
	private GameObject Ball(ItemKind kind, ColorKind color, bool bullet)
	{
		GameObject ball = Sprite(Engine.Prefab(kind + " " + color + (bullet ? " bullet" : string.Empty)), EnumHelper.GetColor(color));
		// Kinematic, so it holds its place until Drop turns the flag off and lets it fall.
		ball.AddComponent<Rigidbody2D>().isKinematic = true;
		if (bullet)
		{
			ball.AddComponent<Bullet>();
		}
		else if (kind == ItemKind.Explosive)
		{
			ball.AddComponent<ExplosiveCandy>();
		}
		else
		{
			// Explosive balls take no colour field, so their GetColor stays Random.
			BaseColorCandy candy = kind == ItemKind.Linked ? ball.AddComponent<LinkedCandy>() : ball.AddComponent<NormalCandy>();
			candy.color = color;
		}

		// Bullets get no collider and no Candy layer, so a flying bullet's overlap test never
		// finds a spare or loaded bullet.
		if (!bullet)
		{
			ball.layer = LayerMask.NameToLayer("Candy");
			ball.AddComponent<CircleCollider2D>();
		}

		prefabConfig.Add(new PrefabConfig { kind = kind, color = color, bullet = bullet, prefab = ball });
		return ball;
	}
}
