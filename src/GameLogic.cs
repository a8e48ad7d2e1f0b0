/*
 * Runs one level of a bubble-shooter style game on an offset grid of cells. Awake loads the level
 * and its limits, Start builds the aim dots and fills the grid, and StartGame launches the Aiming
 * coroutine, which loops through shifting the board, aiming, launching, waiting for the bullet,
 * counting a move and checking for a win or a loss. LandCandy attaches a ball through GetLandCell,
 * burns matching groups in CheckBurn and drops detached candies in CheckFall. Two counters hold
 * the loop back: locked pauses aiming after a move, and flyObjectCount makes the end-of-game steps
 * wait. On a win, the remaining moves become bonus balls, the collected balls are replayed in a
 * pinball phase gated by pinballLock, and WinCoroutine saves progress; a loss is recorded by
 * SetLose and shown by Lose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class GameLogic : MonoBehaviour
{
	/// <summary>
	/// Used both to inset the side walls when computing leftx and rightx and as the circle radius
	/// in every trajectory overlap test.
	/// </summary>
	internal const float BallRadius = 0.15f;

	/// <summary>
	/// Size of the pool of small aim dots created in Start; SetupAim stops tracing once the dot
	/// count reaches it.
	/// </summary>
	private const int AimPointCount = 70;

	private static ProjectConfig config;

	/// <summary>
	/// Задержка перед началом (завершением) сдвига игрового поля
	/// </summary>
	public float delayBeforeLevelShift = 1f;

	/// <summary>
	/// Скорость сдвига игрового поля
	/// </summary>
	public float LevelShiftSpeed = 3f;

	/// <summary>
	/// Время анимации смены цвета
	/// </summary>
	public float ChangeColorTime = 0.5f;

	public GUISkin skin;

	public Animator djinn;

	/// <summary>
	/// Level prefab used when the game kind is not Campaign, Editor or RandomServerLevel.
	/// </summary>
	public LevelConfig DevLevel;

	/// <summary>
	/// ДОска с игровым порем
	/// </summary>
	public Transform Board;

	/// <summary>
	/// Положения стелочки
	/// </summary>
	public Transform Weapon;

	/// <summary>
	/// Awake reads the position and lossyScale.x of both borders once, to compute leftx and rightx.
	/// </summary>
	public Transform LeftBorder;

	public Transform RightBorder;

	public List<PrefabConfig> prefabConfig;

	/// <summary>
	/// New bullets and the explosive booster ball are instantiated here, rotated to the current aim
	/// angle.
	/// </summary>
	public Transform BulletSpawn;

	/// <summary>
	/// Anchor for queued bullets; GetBulletPosition offsets each queued bullet from it.
	/// </summary>
	public Transform SpareBullet;

	/// <summary>
	/// Положения камеры для пинбола
	/// </summary>
	public Transform PinballCameraPlace;

	/// <summary>
	/// Pinball balls are placed 0.3 units below the lower edge of this border.
	/// </summary>
	public Transform BottomBorder;

	public float delayBetweenPinballsSpawn = 0.5f;

	/// <summary>
	/// Таймаут, по истечению которого последний блик будет принудительно закончен
	/// </summary>
	public float pinballTimeout = 10f;

	/// <summary>
	/// Чувствительность
	/// </summary>
	public float Sensitivity;

	/// <summary>
	/// Задержка перед тем, как заблокировать прицеливание
	/// </summary>
	public float LockAimingDelay;

	/// <summary>
	/// Awake disables the colliders on these points; GetRandomPinballStartPosition picks one of
	/// them uniformly.
	/// </summary>
	public Transform[] PinballSpawnPoints;

	/// <summary>
	/// Awake caches the center and radius of this collider and then disables it.
	/// </summary>
	public CircleCollider2D pinballBounds;

	internal Vector2 pinballBoundsCenter;

	internal float pinballBoundsRadius;

	/// <summary>
	/// Increased by AddScore, doubled while doubleScoreMode is on; it is checked against
	/// TargetScore and used to compute the star count.
	/// </summary>
	internal pint score;

	/// <summary>
	/// Сколько ходов уже сделано
	/// </summary>
	internal pint moves;

	/// <summary>
	/// Set in Awake when DevLevel is used; StartGame then runs without the mission popup, and the
	/// first ShiftLevel snaps the board into place.
	/// </summary>
	internal bool dev;

	/// <summary>
	/// В течение какого времени делались попытки отстрелить бульбончик
	/// </summary>
	internal pfloat passedTime;

	/// <summary>
	/// Lose returns early only when this flag and pinballEnded are both set; StartPinball does
	/// nothing once this is set.
	/// </summary>
	private bool gameEnded;

	private bool pinballEnded;

	private bool gameStarted;

	/// <summary>
	/// False until the first ShiftLevel finishes. While it is false, dev mode snaps the board at
	/// once and other modes wait delayBeforeLevelShift before animating; every later shift animates
	/// without that wait.
	/// </summary>
	private bool ignoreLevelShiftDelay;

	/// <summary>
	/// Счетчик локов, игровой цикл блокируется, пока он не станет нулевым
	/// </summary>
	private int locked;

	/// <summary>
	/// Starts from the dynamic-difficulty limit; the AddMoves booster raises it.
	/// </summary>
	internal pint MoveLimit;

	internal pint TimeLimit;

	/// <summary>
	/// Indexed [row][column]; row 0 is the top row that CheckFall treats as attached. Rows can
	/// differ in length, AddRow grows the list, and PackRaw trims empty rows at the bottom.
	/// </summary>
	internal List<Cell[]> cells;

	private List<AimPoint> aimPoints = new List<AimPoint>();

	private AimPoint aimPointBig;

	/// <summary>
	/// Текущий угол вектора выстела
	/// </summary>
	private float angle;

	/// <summary>
	/// Положение мыши, когда она была нажата
	/// </summary>
	private Vector3 lockedMousePosition;

	/// <summary>
	/// Время, в которое прицел был окончательно выбран и запущен
	/// </summary>
	private float lockTime;

	/// <summary>
	/// Board position before any shift; ShiftLevel moves the board up from here by the number of
	/// rows that need to be shifted.
	/// </summary>
	private Vector3 originalBoardPosition;

	/// <summary>
	/// Определяет, срабатывает ли выстрел при первом же отскоке
	/// </summary>
	private bool superAim;

	/// <summary>
	/// Inner x limits for a ball centre; MoveAndReflect reflects off them.
	/// </summary>
	private float rightx;

	private float leftx;

	/// <summary>
	/// Включает режим удвоения очков. Действует до первой неуспешной цепочки.
	/// </summary>
	private bool doubleScoreMode;

	/// <summary>
	/// Number of consecutive burning chains; it raises the points per ball and turns on double
	/// score when it reaches 5.
	/// </summary>
	private int successfulComboCounter;

	/// <summary>
	/// Количество объектов, летящих по игровому полю
	/// </summary>
	private int flyObjectCount;

	/// <summary>
	/// Set by SetLose; Aiming leaves its loop once it holds a value and then calls Lose with it.
	/// </summary>
	private LostCondition? alreadyLosed;

	private int pinballLock;

	/// <summary>
	/// Colours queued for CheckLinkedCandies, which removes each colour after killing the matching
	/// linked candies.
	/// </summary>
	internal HashSet<ColorKind> toBurnLinkedCandies = new HashSet<ColorKind>();

	/// <summary>
	/// Reported to LevelStat in WinCoroutine.
	/// </summary>
	private int usedBoosters;

	/// <summary>
	/// Target length of SpareBullets; FillSpareColors tops the queue up to this length, and
	/// BoosterAddBall raises it.
	/// </summary>
	private int spareBulletCount = 2;

	public int maxSpareBulletCount = 4;

	/// <summary>
	/// Index 0 is the loaded bullet at the weapon; the rest wait in queue order.
	/// </summary>
	private List<Bullet> SpareBullets = new List<Bullet>();

	public bool forceProd;

	/// <summary>
	/// Index of the next free small dot in AddAimPoint; SetupAim resets it on every redraw.
	/// </summary>
	private int currentAimPointCount;

	/// <summary>
	/// Guards ShiftLevel; a second call made while a shift is running returns at once instead of
	/// waiting for it.
	/// </summary>
	private bool shiftingLevel;

	private List<GameObject> collectedBalls = new List<GameObject>();

	/// <summary>
	/// Count of balls of each colour, kept by IncBallsByColor and DecBallsByColor; bullet colours
	/// are drawn from it.
	/// </summary>
	private Dictionary<ColorKind, int> ballsByColor = new Dictionary<ColorKind, int>();

	public bool Paused { get; set; }

	private void Awake()
	{
		GlobalSetup.CheckProjectSettings();
		// Center and radius are cached here so they can still be used after the collider is
		// disabled on the next line.
		pinballBoundsCenter = pinballBounds.transform.position;
		pinballBoundsRadius = pinballBounds.radius;
		pinballBounds.enabled = false;
		// A ball centre stays one full x scale plus one ball radius away from each wall position.
		// For example, a right wall at x 4 with scale 0.5 gives rightx = 4 - 0.5 - 0.15 = 3.35.
		rightx = RightBorder.position.x - RightBorder.lossyScale.x - BallRadius;
		leftx = LeftBorder.position.x + LeftBorder.lossyScale.x + BallRadius;
		score = 0;
		moves = 0;
		// Registers this instance, so the static Pause and Unpause can reach it.
		The.gameLogic = this;
		PrefabLibrary.Add(prefabConfig);
		Music.Play(MusicTrackKind.InGame, false);
		LevelConfig original;
		// Only these three game kinds use The.nextLevel. Any other kind uses DevLevel, turns on
		// dev, installs empty integration callbacks and creates a default save.
		if (The.gameKind == GameKind.Campaign || The.gameKind == GameKind.Editor ||
			The.gameKind == GameKind.RandomServerLevel)
		{
			original = The.nextLevel;
			Debug.Log("Loaded level " + original.Campaign + " " + original.Index);
		}
		else
		{
			dev = true;
			original = DevLevel;
			Debug.Log("NON Fixed random");
			// Integration debug
			IntegrationCallbacks.OnProgressReady = () => { };
			IntegrationCallbacks.OnLoginFailed = (s) => { };
			IntegrationCallbacks.OnConnectionFailed = (s) => { };
			IntegrationCallbacks.OnRubiesChanged = () => { };
			IntegrationCallbacks.OnLoadFromBackup = () => { };
			IntegrationCallbacks.OnFriendsReceived = () => { };
			IntegrationCallbacks.OnPaymentSystemInit = () => { };
			IntegrationCallbacks.ShowGiftsAndBonusesPopup = () => { };
			IntegrationCallbacks.OnPaymentSystemInit = () => { };
			The.progress = Progress.CreateDefaultSave();
		}

		Integration.Init();
		originalBoardPosition = Board.transform.position;
		// The level prefab is instantiated, so The.level refers to the new instance. Check runs on
		// that instance before the move and time limits are read from it.
		GameObject levelObject = Instantiate(original.gameObject) as GameObject;
		The.level = levelObject.GetComponent<LevelConfig>();
		The.level.Check();
		MoveLimit = GlobalLogic.GetLimitUsingDynamicDifficulty(The.level, The.level.MoveLimit);
		TimeLimit = GlobalLogic.GetLimitUsingDynamicDifficulty(The.level, The.level.TimeLimit);
		foreach (Transform spawnPoint in PinballSpawnPoints)
		{
			spawnPoint.GetComponent<CircleCollider2D>().enabled = false;
		}
	}

	private void Start()
	{
		// A Campaign level takes one life at start unless the account is premium.
		if (The.gameKind == GameKind.Campaign && !Wealth.IsPremiumAccount())
		{
			Wealth.Consume(WealthType.LIVES, 1, TransactionType.SpendLife);
			Debug.Log("Taking one live. Left:" + Wealth.Get(WealthType.LIVES));
		}

		// The big dot and the small dots are created once here and reused on every aim redraw.
		aimPointBig = CreateAimPoint(GamePrefabs.instance.AimBig);
		for (int i = 0; i < AimPointCount; i++)
		{
			aimPoints.Add(CreateAimPoint(GamePrefabs.instance.Aim));
		}

		HideAim();
		// The grid is built before the GUI gets the win condition, so the first GUI sync sees
		// filled cells.
		FillLevel();
		GameGui.instance.SetWinCondition(The.level.WinCondition);
		if (The.level.WinCondition == WinCondition.NoWinCondition)
		{
			Debug.LogWarning("No win condition");
		}

		// Dev, Editor and RandomServerLevel start at once. Other kinds show the mission popup
		// after 1000 ms and pass StartGame to it as its callback.
		if (dev || The.gameKind == GameKind.Editor || The.gameKind == GameKind.RandomServerLevel)
		{
			StartGame();
		}
		else
		{
			UIUtils.SetTimeout(
				delegate
				{
					MissionPopup.ShowPopup(The.level, StartGame);
				}, 1000);
		}
	}

	/// <summary>
	/// Instantiates the prefab, caches its child SpriteRenderer for tinting and starts the point
	/// disabled.
	/// </summary>
	private AimPoint CreateAimPoint(GameObject prefab)
	{
		AimPoint aimPoint = new AimPoint();
		aimPoint.aim = Instantiate(prefab) as GameObject;
		aimPoint.renderer = aimPoint.aim.GetComponentInChildren<SpriteRenderer>();
		aimPoint.enabled = false;
		return aimPoint;
	}

	/// <summary>
	/// The first ball of a colour adds the key with a count of 1.
	/// </summary>
	public void IncBallsByColor(ColorKind color)
	{
		int count;
		if (ballsByColor.TryGetValue(color, out count))
		{
			ballsByColor[color] = count + 1;
		}
		else
		{
			ballsByColor.Add(color, 1);
		}
	}

	/// <summary>
	/// A colour with no entry only logs an error. A count that reaches zero stays in the
	/// dictionary, and IsColorPresent treats zero or less as absent.
	/// </summary>
	public void DecBallsByColor(ColorKind color)
	{
		int count;
		if (ballsByColor.TryGetValue(color, out count))
		{
			ballsByColor[color] = count - 1;
		}
		else
		{
			Debug.LogError("Error when decreasing balls by color: there were no balls of " + color);
		}
	}

	private void FillLevel()
	{
		// Each of the level's rows gets its own width and cells filled with their configured start
		// item and colour. AddRow then appends one empty row, and Pack trims the bottom.
		cells = new List<Cell[]>();
		for (int i = 0; i < The.level.numberOfRows; i++)
		{
			int numberOfColumnsForRow = LevelConfig.GetNumberOfColumnsForRow(i);
			cells.Add(new Cell[numberOfColumnsForRow]);
			for (int j = 0; j < numberOfColumnsForRow; j++)
			{
				Cell cell = new Cell(j, i);
				cells[i][j] = cell;
				cell.FillCandy(cell.CellConfig.startItem, cell.CellConfig.startColor);
			}
		}

		AddRow();
		Pack();
		// AfterStart runs only after packing, when every row of the grid exists.
		foreach (Cell[] row in cells)
		{
			foreach (Cell cell in row)
			{
				if (cell.candy != null)
				{
					cell.candy.AfterStart();
				}
			}
		}

		FillSpareColors();
	}

	/// <summary>
	/// Non-special queued bullets whose colour no longer appears in ballsByColor are replaced with
	/// a new random bullet. The queue is then topped up to spareBulletCount, but it is never
	/// shortened.
	/// </summary>
	private void FillSpareColors()
	{
		for (int i = 0; i < SpareBullets.Count; i++)
		{
			if (!IsColorPresent(SpareBullets[i].Color) && !SpareBullets[i].IsSpecial())
			{
				Destroy(SpareBullets[i].gameObject);
				SpareBullets[i] = CreateBullet();
			}
		}

		while (SpareBullets.Count < spareBulletCount)
		{
			SpareBullets.Add(CreateBullet());
		}

		AssignSpareBullets();
	}

	/// <summary>
	/// The colour value is used directly as an index into the Bullet prefab array; a value outside
	/// the array logs an error and returns null.
	/// </summary>
	private Bullet CreateBullet()
	{
		ColorKind colorKind = GenerateBulletColor();
		int colorIndex = (int) colorKind;
		if (GamePrefabs.instance.Bullet.Length <= colorIndex)
		{
			Debug.LogError("Color kind: " + colorKind + " " + colorIndex);
			return null;
		}

		GameObject bulletObject = Instantiate(GamePrefabs.instance.Bullet[colorIndex], BulletSpawn.transform.position,
			Quaternion.Euler(0f, 0f, angle)) as GameObject;
		Bullet bullet = bulletObject.GetComponent<Bullet>();
		bullet.Color = colorKind;
		return bullet;
	}

	/// <summary>
	/// Each bullet is placed by its queue index and given that index as its sorting order. All aim
	/// dots then take the colour of the loaded bullet.
	/// </summary>
	private void AssignSpareBullets()
	{
		for (int i = 0; i < SpareBullets.Count; i++)
		{
			SpareBullets[i].SetInitialPosition(i);
			SpareBullets[i].GetComponent<SpriteRenderer>().sortingOrder = i;
		}

		BoosterButton.UpdateBoosterButton(SpellKind.ExplosiveBall);
		Bullet bullet = SpareBullets[0];
		if (bullet != null)
		{
			Color color = EnumHelper.GetColor(bullet.Color);
			foreach (AimPoint aimPoint in aimPoints)
			{
				aimPoint.renderer.color = color;
			}

			aimPointBig.renderer.color = color;
		}
	}

	/// <summary>
	/// Resets the attempt timer and starts Aiming, which drives the rest of the game.
	/// </summary>
	private void StartGame()
	{
		gameStarted = true;
		passedTime = 0f;
		SoundUtils.PlaySound(SoundFxManager.instance.gameStart);
		StartCoroutine(Aiming());
	}

	private IEnumerator Aiming()
	{
		while (true)
		{
			// The board shift finishes before each turn. The queue is refreshed afterwards,
			// because the last move may have removed colours from the board.
			yield return StartCoroutine(ShiftLevel());
			FillSpareColors();
			bool pressed = false;
			SetupAim();
			while (true)
			{
				// While any popup is shown, input is ignored and the loop only waits frames.
				if (IngamePopup.PopupsShown())
				{
					yield return null;
				}
				else
				{
					// Bot mode waits 0.3 s, computes the best move for the loaded colour, aims at
					// the screen point one unit from the weapon along that direction, and fires
					// without input.
					if (GlobalSetup.bot)
					{
						yield return new WaitForSeconds(0.3f);
						ColorKind color = SpareBullets[0].Color;
						Vector2 bestDirection;
						GetBestMove(color, out bestDirection);
						UpdateAim(Camera.main.WorldToScreenPoint(Weapon.transform.position +
																 new Vector3(bestDirection.x, bestDirection.y)));
						break;
					}

					Vector3 mousePosition = Input.mousePosition;
					// The middle button counts only on the frame it goes down; the left button
					// counts while it is held.
					bool middleButtonPressed = Input.GetMouseButtonDown(2);
					bool mousePressed = Input.GetMouseButton(0) || middleButtonPressed;
					bool launch = false;
					// A first press must hit BoardCollider or AimingCollider to start dragging, or
					// hit ChangeColor to swap bullets. While dragging, the aim follows the
					// pointer; releasing over AimingCollider launches. With no button held, the
					// aim follows the hovering pointer.
					if (mousePressed)
					{
						if (pressed)
						{
							UpdateAim(mousePosition);
						}
						else
						{
							RaycastHit hitInfo;
							if (Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out hitInfo))
							{
								switch (hitInfo.collider.name)
								{
									case "BoardCollider":
									case "AimingCollider":
										pressed = true;
										break;
									case "ChangeColor":
										// The swap coroutine is awaited, so input resumes only
										// after ChangeColorTime has passed.
										yield return StartCoroutine(ChangeColor());
										break;
								}
							}
						}
					}
					else if (pressed)
					{
						pressed = false;
						foreach (RaycastHit raycastHit in Physics.RaycastAll(Camera.main.ScreenPointToRay(mousePosition)))
						{
							if (raycastHit.collider.name == "AimingCollider")
							{
								UpdateAim(mousePosition);
								launch = true;
								break;
							}
						}
					}
					else
					{
						UpdateAim(mousePosition);
					}

					if (launch)
					{
						break;
					}
				}

				yield return null;
			}

			// The loaded bullet leaves the queue and the queue is refilled at once. The loop then
			// waits until Unity's null check reports the bullet object destroyed.
			Bullet bullet = SpareBullets[0];
			bullet.Launch();
			SpareBullets.RemoveAt(0);
			FillSpareColors();
			while (bullet != null)
			{
				yield return null;
			}

			// One more frame passes before the move is counted.
			yield return null;
			MakeMove();
			// If anything called Lock during the move, the aim stays hidden until every Lock has
			// been matched by an Unlock.
			if (IsLocked())
			{
				HideAim();
				while (IsLocked())
				{
					yield return null;
				}

				SetupAim();
			}

			// When the move limit is reached without a win, the loop waits for flying objects,
			// then offers the AddMoves popup. If the limit is still reached after the popup
			// closes, a MovesOut loss is recorded.
			if (MoveLimit <= moves && !IsWinning())
			{
				while (flyObjectCount > 0)
				{
					yield return null;
				}

				bool popupClosed = false;
				BuySpellPopup.ShowPopup(SpellKind.AddMoves, true, delegate { popupClosed = true; });
				while (!popupClosed)
				{
					yield return null;
				}

				if (MoveLimit <= moves)
				{
					SetLose(LostCondition.MovesOut);
					break;
				}
			}

			// The loop also exits on a loss recorded from outside through SetLose.
			if (IsWinning() || alreadyLosed.HasValue)
			{
				break;
			}
		}

		// On a win, every remaining candy is dropped, the loop waits for flying objects, the bonus
		// fountain starts, and the loop waits again before pinball. On a loss, only the waits run,
		// and then Lose is called.
		HideAim();
		if (!alreadyLosed.HasValue)
		{
			DropAll();
		}

		while (flyObjectCount > 0)
		{
			yield return null;
		}

		if (!alreadyLosed.HasValue)
		{
			StartCoroutine(Fountain());
		}

		while (flyObjectCount > 0)
		{
			yield return null;
		}

		if (alreadyLosed.HasValue)
		{
			Lose(alreadyLosed.Value);
		}
		else
		{
			StartPinball();
		}
	}

	private IEnumerator Fountain()
	{
		// Fires one bonus ball per remaining move, 0.2 s apart; for example, MoveLimit 20 with 15
		// moves used gives 5 balls. Each ball also increments moves.
		int i = RemainingMoves();
		while (i > 0)
		{
			ColorKind color = GetRandomColor();
			GameObject bonusBall = AddChild(
				GamePrefabs.instance.GetPrefab(ItemKind.Normal, color, true), Vector3.zero);
			bonusBall.transform.position = Weapon.transform.position;
			// Adds NormalCandy when the prefab has no CandyObject.
			CandyObject candyComponent = bonusBall.GetComponent<CandyObject>() ?? bonusBall.AddComponent<NormalCandy>();
			candyComponent.Drop();
			// The integer Random.Range excludes its maximum, so the launch angle falls between -30
			// and 29 degrees; the ball is then pushed 15 units per second along that angle.
			int randomAngle = Random.Range(-30, 30);
			bonusBall.transform.rotation = Quaternion.Euler(0f, 0f, randomAngle);
			bonusBall.rigidbody2D.velocity = bonusBall.transform.rotation * new Vector3(0, 15);
			moves++;
			GameGui.instance.Sync();
			yield return new WaitForSeconds(0.2f);
			i--;
		}
	}

	/// <summary>
	/// Вычислить лучший ход
	/// </summary>
	private Cell GetBestMove(ColorKind color, out Vector2 outdirection)
	{
		Cell bestCell = cells[0][0];
		int bestScore = int.MinValue;
		Vector2 bestDirection = Vector2.one;
		// Scans from the bottom row upward over rows whose index is at least Count - 8.7. For
		// example, 12 rows gives i from 11 down to 4, while 5 rows scans all of them.
		for (int i = cells.Count - 1; i >= Mathf.Max(0f, cells.Count - 8.7f); i--)
		{
			for (int j = 0; j < cells[i].Length; j++)
			{
				Cell cell = cells[i][j];
				// Only empty cells with at least one filled neighbour are candidates.
				if (!cell.IsEmpty())
				{
					continue;
				}

				int ncount = 0;
				ForEachNeighbour(cell,
					delegate(Cell c)
					{
						if (!c.IsEmpty())
						{
							ncount++;
						}
					});
				if (ncount <= 0)
				{
					continue;
				}

				int estimatedScore = cell.GetEstimatedScore(color);
				// A cell must score strictly higher to replace the current best, so the first cell
				// found wins a tie.
				if (estimatedScore <= bestScore)
				{
					continue;
				}

				Vector2 direction;
				// Aims at points a quarter unit left of the cell centre, then a quarter unit
				// right, each tried straight and with one wall bounce.
				if (CanShootAnyDirection(cell.globalPosition - new Vector2(0.25f, 0f), cell, out direction))
				{
					bestScore = estimatedScore;
					bestCell = cell;
					bestDirection = direction;
				}
				else if (CanShootAnyDirection(cell.globalPosition + new Vector2(0.25f, 0f), cell, out direction))
				{
					bestScore = estimatedScore;
					bestCell = cell;
					bestDirection = direction;
				}
			}
		}

		// If no candidate is reachable, the result stays cells[0][0] with direction (1,1). The big
		// dot marks whichever cell is returned.
		AddAimPoint(bestCell.globalPosition, true);
		outdirection = bestDirection;
		Debug.Log("Best move " + bestCell + " " + bestScore);
		return bestCell;
	}

	private void DropAll()
	{
		foreach (Cell[] row in cells)
		{
			foreach (Cell cell in row)
			{
				if (cell.candy != null)
				{
					cell.candy.Drop();
				}
			}
		}
	}

	private bool IsWinning()
	{
		return IsWinningByEmptyCells() || IsWinningByScores();
	}

	/// <summary>
	/// Pointer positions that are not over AimingCollider leave the aim unchanged. The angle is
	/// measured from the weapon to the pointer in screen space and clamped to ±80 degrees, and then
	/// the loaded bullet is rotated to match.
	/// </summary>
	private void UpdateAim(Vector3 mousePosition)
	{
		bool overAimingCollider = false;
		foreach (RaycastHit raycastHit in Physics.RaycastAll(Camera.main.ScreenPointToRay(mousePosition)))
		{
			if (raycastHit.collider.name == "AimingCollider")
			{
				overAimingCollider = true;
				break;
			}
		}

		if (!overAimingCollider)
		{
			return;
		}

		angle = GetAngle(mousePosition - Camera.main.WorldToScreenPoint(Weapon.transform.position));
		angle = Mathf.Clamp(angle, -80f, 80f);
		SetupAim();
		SpareBullets[0].transform.rotation = Quaternion.Euler(0f, 0f, angle);
	}

	private bool CanShoot(Vector2 from, Cell targetCell, Vector2 dir)
	{
		// Each step moves dir/30, so a normalized direction moves 1/30 unit per step. The
		// simulation reflects off the side walls and stops at the first overlap with the Ceil or
		// Candy layer, or after 100000 steps.
		dir *= 1f / 30;
		Vector2 pos = from;
		for (int i = 0; i < 100000; i++)
		{
			if (MoveAndReflect(ref pos, dir))
			{
				dir.x = -dir.x;
			}

			foreach (Collider2D collider2D in Physics2D.OverlapCircleAll(pos, BallRadius))
			{
				if (collider2D.gameObject.layer == LayerMask.NameToLayer("Ceil") ||
					collider2D.gameObject.layer == LayerMask.NameToLayer("Candy"))
				{
					// The result is true only if the landing cell equals targetCell. GetLandCell
					// goes through GetAlignedPosition, which can append rows to cells, so this
					// check can grow the grid.
					Cell landCell = GetLandCell(pos, dir, collider2D.GetComponent<CandyObject>());
					return targetCell == landCell;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Tries the straight line from the weapon to from, then from mirrored in the right and in the left
	/// wall for one bounce. The direction is the first that reaches targetCell.
	/// </summary>
	private bool CanShootAnyDirection(Vector2 from, Cell targetCell, out Vector2 direction)
	{
		Vector2 weapon = Weapon.transform.position;
		// Mirroring about a wall turns one bounce into a straight aim. For example, with rightx
		// 3.35 and from.x 2, the ray aims at x 4.7 and reflects back to x 2 at the same height.
		foreach (float x in new[] {from.x, 2*rightx - from.x, 2*leftx - from.x})
		{
			direction = (new Vector2(x, from.y) - weapon).normalized;
			if (CanShoot(weapon, targetCell, direction))
			{
				return true;
			}
		}

		direction = Vector2.zero;
		return false;
	}

	private void SetupAim()
	{
		// Traces from the weapon in steps of 1/30 unit and places one small dot per 30 steps.
		// Without superAim, the trace stops at the first candy or ceiling overlap. With superAim,
		// it stops at the first wall bounce or hit, places a dot there, and marks the landing cell
		// with the big dot.
		int moveCount = 30;
		bool supperAimRebound = false;
		Vector3 vector = Quaternion.Euler(0f, 0f, angle)*new Vector3(0f, 1f/moveCount);
		Vector2 center = Weapon.transform.position;
		currentAimPointCount = 0;
		for (int i = 0; i < aimPoints.Count; i++)
		{
			aimPoints[i].enabled = false;
		}

		int step = 0;
		GameObject hitObject = null;
		while (true)
		{
			if (MoveAndReflect(ref center, vector))
			{
				vector.x = -vector.x;
				if (superAim)
				{
					supperAimRebound = true;
				}
			}

			bool hit = false;
			foreach (Collider2D collider2D in Physics2D.OverlapCircleAll(center, BallRadius))
			{
				if (collider2D.gameObject.layer == LayerMask.NameToLayer("Ceil") ||
					collider2D.gameObject.layer == LayerMask.NameToLayer("Candy"))
				{
					hitObject = collider2D.gameObject;
					hit = true;
				}
			}

			if (hit)
			{
				if (!superAim)
				{
					break;
				}
				supperAimRebound = true;
			}

			if ((step%moveCount == 0 && step > 0) || supperAimRebound)
			{
				// This is the number of dots so far, rounded up: step 60 gives (60 + 29) / 30 = 2.
				// Reaching the pool size ends the trace, so the loop places at most 69 dots.
				int dots = (step + moveCount - 1)/moveCount;
				if (dots >= aimPoints.Count)
				{
					break;
				}

				AddAimPoint(center);
				if (supperAimRebound)
				{
					break;
				}
			}

			step++;
		}

		// The landing cell is computed from the final trace position and direction, the same way a
		// real landing would be.
		if (superAim && hitObject != null)
		{
			CandyObject candy = hitObject.GetComponent<CandyObject>();
			Cell landCell = GetLandCell(center, vector, candy);
			AddAimPoint(landCell.globalPosition, true);
		}

		for (int i = 0; i < aimPoints.Count; i++)
		{
			aimPoints[i].CheckEnabled();
		}

		aimPointBig.CheckEnabled();
	}

	/// <summary>
	/// There is one big dot, which is moved on each call. Small dots are taken in order, and
	/// requests beyond the pool are ignored.
	/// </summary>
	private void AddAimPoint(Vector2 p, bool bigPointPrefab = false)
	{
		AimPoint aimPoint = null;
		if (bigPointPrefab)
		{
			aimPoint = aimPointBig;
		}
		else
		{
			if (currentAimPointCount >= aimPoints.Count)
			{
				return;
			}

			aimPoint = aimPoints[currentAimPointCount];
		}

		aimPoint.enabled = true;
		aimPoint.aim.transform.position = p;
		currentAimPointCount++;
	}

	/// <summary>
	/// Moves p by dir. If p would pass a wall while moving toward it, the overshoot is folded back
	/// inside and true is returned, so the caller negates dir.x. For example, rightx 3.35, p.x 3.33
	/// and dir.x 0.05 give p.x = 3.35 - (0.05 - 0.02) = 3.32; y always advances by dir.y.
	/// </summary>
	public bool MoveAndReflect(ref Vector2 p, Vector2 dir)
	{
		Vector2 vector = p + dir;
		if (vector.x > rightx && dir.x > 0f)
		{
			p.x = rightx - (dir.x - (rightx - p.x));
			p.y = vector.y;
			return true;
		}

		if (vector.x < leftx && dir.x < 0f)
		{
			p.x = leftx + (-dir.x - (p.x - leftx));
			p.y = vector.y;
			return true;
		}

		p = vector;
		return false;
	}

	private void HideAim()
	{
		aimPointBig.enabled = false;
		for (int i = 0; i < aimPoints.Count; i++)
		{
			aimPoints[i].enabled = false;
		}
	}

	/// <summary>
	/// Angles are measured from the +y axis, counter-clockwise positive: (0,1) gives 0, (1,0) gives
	/// -90 and (-1,0) gives 90. (-1,-1) gives -225, which wraps to 135.
	/// </summary>
	public static float GetAngle(Vector2 a)
	{
		float degrees = Mathf.Atan2(a.y, a.x)*Mathf.Rad2Deg - 90f;
		if (degrees < -180f)
		{
			degrees += 360f;
		}

		return degrees;
	}

	/// <summary>
	/// Runs only once both end flags have been set by an earlier end. It sets both flags, counts a
	/// failure and shows the lose popup, whose action quits the game.
	/// </summary>
	public void Lose(LostCondition lostCondition, System.Action closeButtonAction = null)
	{
		if (gameEnded && pinballEnded)
		{
			return;
		}

		gameEnded = true;
		GlobalLogic.UpdateTimesFailed();
		pinballEnded = true;
		Debug.LogWarning("Lose: " + lostCondition);
		SoundUtils.PlaySound(SoundFxManager.instance.gameLost);
		LoseLevelPopup.ShowPopup(lostCondition, ScenesLogic.QuitGame);
	}

	public ColorKind GetRandomColor()
	{
		// The integer Random.Range excludes its maximum, so this yields numberOfColours values
		// starting at ColorOffset; for example, an offset of 1 with 4 colours gives 1 to 4.
		return (ColorKind) Random.Range(CellConfig.ColorOffset, The.level.numberOfColours + CellConfig.ColorOffset);
	}

	/// <summary>
	/// Parents the new object to Board with the given local position and unit scale. A null prefab
	/// logs an error and returns null.
	/// </summary>
	public GameObject AddChild(GameObject prefab, Vector3 localPosition)
	{
		if (prefab == null)
		{
			Debug.LogError("Empty prefab");
			return null;
		}

		GameObject gameObject = Instantiate(prefab) as GameObject;
		gameObject.transform.parent = Board;
		gameObject.transform.localPosition = localPosition;
		gameObject.transform.localScale = Vector3.one;
		return gameObject;
	}

	public bool LandCandy(Vector3 position, ColorKind color, ItemKind type, GameObject hit, Vector2 velocity)
	{
		// Returns false without landing when the hit candy's OnPreHit refuses the hit.
		CandyObject candyObject = hit.GetComponent<CandyObject>();
		if (candyObject != null && !candyObject.OnPreHit())
		{
			return false;
		}

		Cell landCell = GetLandCell(position, velocity, candyObject);
		landCell.FillCandy(type, color);
		// Neighbours already in a chain are skipped when the new candy connects to them.
		ForEachNeighbour(landCell,
			delegate(Cell a)
			{
				if (a.candy != null && !a.candy.chain)
				{
					a.candy.OnConnectNeighbour(landCell.candy);
				}
			});
		if (candyObject != null && !candyObject.chain)
		{
			candyObject.OnHit(landCell.candy);
		}

		// Neighbours get the after-check notification only when the landing burned nothing.
		if (landCell.candy != null && !CheckBurn(landCell))
		{
			ForEachNeighbour(landCell,
				delegate(Cell a)
				{
					if (a.candy != null && a.candy.Cell != null)
					{
						a.candy.OnConnectNeighbourAfterCheckBurn(landCell.candy);
					}
				});
		}

		// Candies cut off by the burn are dropped before the bump animation. The bump source is
		// one unit back along the velocity, and it reaches every candy within four neighbour
		// steps.
		CheckFall();
		Vector3 forcePosition = landCell.localPosition -
								new Vector3(velocity.normalized.x, velocity.normalized.y);
		if (landCell.candy != null)
		{
			landCell.candy.OnNeighbourConnectAnimation(forcePosition);
		}

		ForEachNeighbour(landCell, 4,
			delegate(Cell a)
			{
				if (a.candy != null)
				{
					a.candy.OnNeighbourConnectAnimation(forcePosition);
				}
			});
		return true;
	}

	/// <summary>
	/// Snaps to the nearest grid cell. If that cell is occupied, the empty neighbour of the hit
	/// candy closest to the position (in board space) is used. If it is still occupied, the
	/// position one unit back along the velocity is snapped. A cell that is still full only logs an
	/// error and is returned anyway.
	/// </summary>
	private Cell GetLandCell(Vector3 position, Vector2 velocity, CandyObject candyObject)
	{
		Cell alignedPosition = GetAlignedPosition(position);
		if (!alignedPosition.IsEmpty())
		{
			if (candyObject != null)
			{
				List<Cell> emptyNeighbours = new List<Cell>();
				ForEachNeighbour(candyObject.Cell,
					delegate(Cell x) { if (x.IsEmpty()) emptyNeighbours.Add(x); });
				if (emptyNeighbours.Count > 0)
				{
					Vector2 localPosition = Board.InverseTransformPoint(position);
					emptyNeighbours.Sort(
						delegate(Cell cell1, Cell cell2)
						{
							if (cell1 == cell2)
							{
								return 0;
							}

							if (Vector2.Distance(cell1.localPosition, localPosition) >
								Vector2.Distance(cell2.localPosition, localPosition))
							{
								return 1;
							}

							return -1;
						});
					alignedPosition = emptyNeighbours[0];
				}
			}

			if (!alignedPosition.IsEmpty())
			{
				alignedPosition = GetAlignedPosition(position - new Vector3(velocity.normalized.x, velocity.normalized.y));
			}
		}

		if (!alignedPosition.IsEmpty())
		{
			Debug.LogError("Cannot fill " + alignedPosition);
		}

		return alignedPosition;
	}

	/// <summary>
	/// Returns true when the landing burned anything.
	/// </summary>
	private bool CheckBurn(Cell cell)
	{
		HashSet<Cell> processed = new HashSet<Cell>();
		HashSet<Cell> fits = new HashSet<Cell>();
		if (cell.candy is NormalCandy)
		{
			CalculateColors(cell.candy.GetColor(), cell, processed, fits);
			if (fits.Count >= 3)
			{
				// Points use the streak before it is incremented: the first chain gives 10 per
				// ball, and the third gives 20. On the fifth chain, the counter goes from 4 to 5
				// and double score turns on before scoring, so each ball scores 30 × 2 = 60.
				int points = 10 + successfulComboCounter*5;
				successfulComboCounter++;
				if (successfulComboCounter >= 5)
				{
					SetDoubleScoreMode();
				}

				foreach (Cell item in fits)
				{
					AddScore(points, item.candy.gameObject, item.candy.GetColor());
					item.candy.BurnCoroutine();
				}

				CheckFall();
				CheckLinkedCandies();
				SoundUtils.PlaySound(SoundFxManager.instance.chainProgress);
				return true;
			}

			// A non-burning normal landing ends the streak and double score. Explosive and other
			// candy types leave the streak unchanged.
			if (successfulComboCounter > 0)
			{
				SoundUtils.PlaySound(SoundFxManager.instance.chainEnded);
				successfulComboCounter = 0;
				ClearDoubleScoreMode();
			}
		}
		else if (cell.candy is ExplosiveCandy)
		{
			// An explosive burns every candy within two neighbour steps, and then itself.
			ForEachNeighbour(cell, 2,
				delegate(Cell a)
				{
					if (a.candy != null)
					{
						a.candy.BurnCoroutine();
					}
				});
			cell.candy.BurnCoroutine();
			return true;
		}

		return false;
	}

	private void ClearDoubleScoreMode()
	{
		if (doubleScoreMode)
		{
			Debug.Log("ClearDoubleScoreMode");
			doubleScoreMode = false;
		}
	}

	private void SetDoubleScoreMode()
	{
		if (!doubleScoreMode)
		{
			Debug.Log("SetDoubleScoreMode");
			doubleScoreMode = true;
		}
	}

	/// <summary>
	/// A recursive flood fill. Every visited cell is marked processed, but only burnable candies
	/// that fit the colour are added to fits and expanded further.
	/// </summary>
	public void CalculateColors(ColorKind color, Cell cell, HashSet<Cell> processed, HashSet<Cell> fits)
	{
		if (processed.Contains(cell))
		{
			return;
		}

		processed.Add(cell);
		BaseColorCandy baseColorCandy = cell.candy as BaseColorCandy;
		if (baseColorCandy != null && baseColorCandy.CanBurn() && baseColorCandy.FitColor(color))
		{
			fits.Add(cell);
			ForEachNeighbour(cell, delegate(Cell x) { CalculateColors(color, x, processed, fits); });
		}
	}

	/// <summary>
	/// For a radius above 1, the pool grows one ring per round, using a snapshot so the set is not
	/// changed while it is being enumerated. The action then runs once for each collected cell
	/// except the centre; radius 2 covers neighbours and neighbours of neighbours.
	/// </summary>
	public void ForEachNeighbour(Cell cell, int radius, System.Action<Cell> action)
	{
		if (radius == 1)
		{
			ForEachNeighbour(cell, action);
			return;
		}

		HashSet<Cell> pool = new HashSet<Cell>();
		pool.Add(cell);
		for (int i = 0; i < radius; i++)
		{
			foreach (Cell pooledCell in new HashSet<Cell>(pool))
			{
				ForEachNeighbour(pooledCell, delegate(Cell neighbour) { pool.Add(neighbour); });
			}
		}

		foreach (Cell neighbour in pool)
		{
			if (neighbour != cell)
			{
				action(neighbour);
			}
		}
	}

	/// <summary>
	/// Odd rows sit half a unit to the right (see GetTargetPosition). So the diagonal neighbours of
	/// an even-row cell are in columns c-1 and c of the adjacent rows, and those of an odd-row cell
	/// are in columns c and c+1. Each index is bounds-checked against its own row's length.
	/// </summary>
	public void ForEachNeighbour(Cell cell, System.Action<Cell> action)
	{
		if (cell.column > 0 && cell.row < cells.Count)
		{
			action(
				cells[cell.row][cell.column - 1]);
		}

		if (cell.row < cells.Count && cell.column + 1 < cells[cell.row].Length && cell.column + 1 >= 0)
		{
			action(
				cells[cell.row][cell.column + 1]);
		}

		int offset = cell.row%2 != 1 ? -1 : 0;
		if (cell.row > 0 && cells.Count > cell.row - 1)
		{
			if (cell.column + offset >= 0 && cell.column + offset < cells[cell.row - 1].Length)
			{
				action(cells[cell.row - 1][cell.column + offset]);
			}

			if (cell.column + offset + 1 < cells[cell.row - 1].Length && cell.column + offset + 1 >= 0)
			{
				action(cells[cell.row - 1][cell.column + offset + 1]);
			}
		}

		if (cell.row + 1 >= cells.Count || cell.row + 1 < 0)
		{
			return;
		}

		if (cell.column + offset >= 0 && cell.column + offset < cells[cell.row + 1].Length)
		{
			action(cells[cell.row + 1][cell.column + offset]);
		}

		if (cell.column + offset + 1 < cells[cell.row + 1].Length && cell.column + offset + 1 >= 0)
		{
			action(cells[cell.row + 1][cell.column + offset + 1]);
		}
	}

	internal void CheckLinkedCandies()
	{
		if (toBurnLinkedCandies.Count == 0)
		{
			return;
		}

		// Iterates over a copy so each colour can be removed inside the loop. Every fitting linked
		// candy on the board is killed, wherever it is.
		foreach (ColorKind item in new HashSet<ColorKind>(toBurnLinkedCandies))
		{
			foreach (Cell[] row in cells)
			{
				foreach (Cell cell in row)
				{
					LinkedCandy linkedCandy = cell.candy as LinkedCandy;
					if (linkedCandy != null && linkedCandy.FitColor(item))
					{
						linkedCandy.Kill();
					}
				}
			}

			toBurnLinkedCandies.Remove(item);
		}
	}

	private void CheckFall()
	{
		// A breadth-first search from the candies in row 0 through filled neighbours. Every candy
		// it does not reach is dropped, bottom row first, and then the grid is packed.
		HashSet<Cell> selected = new HashSet<Cell>();
		HashSet<Cell> processed = new HashSet<Cell>();
		foreach (Cell cell in cells[0])
		{
			if (cell.candy != null)
			{
				selected.Add(cell);
				processed.Add(cell);
			}
		}

		while (true)
		{
			HashSet<Cell> newSelected = new HashSet<Cell>();
			foreach (Cell cell in selected)
			{
				ForEachNeighbour(cell,
					delegate(Cell x)
					{
						if (x.candy != null && !processed.Contains(x))
						{
							newSelected.Add(x);
							processed.Add(x);
						}
					});
			}

			if (newSelected.Count == 0)
			{
				break;
			}

			selected = newSelected;
		}

		for (int i = cells.Count - 1; i >= 0; i--)
		{
			foreach (Cell cell in cells[i])
			{
				if (cell.candy != null && !processed.Contains(cell))
				{
					cell.candy.Drop();
				}
			}
		}

		Pack();
	}

	public static Vector3 GetTargetPosition(int column, int row)
	{
		// For example, column 2 in row 3 maps to (2.5, -3, 0); each row lies one unit below the
		// one above.
		return new Vector3(column + (row%2 == 1 ? 0.5f : 0f), -row, 0f);
	}

	/// <summary>
	/// The inverse of GetTargetPosition, relative to the board position only. For example, an
	/// offset of (2.4, -3.1) gives row 3, which is odd, so x becomes 1.9 and the column is 2. Rows
	/// are added until row + 1 exists, and out-of-range values are clamped.
	/// </summary>
	private Cell GetAlignedPosition(Vector3 position)
	{
		position -= Board.transform.position;
		int row = -Mathf.RoundToInt(position.y);
		float x = position.x;
		if (row%2 == 1)
		{
			x -= 0.5f;
		}

		int column = Mathf.RoundToInt(x);
		while (cells.Count <= row + 1)
		{
			AddRow();
		}

		if (row >= cells.Count)
		{
			Debug.LogError("Cell y " + row + " is out of bounds");
			row = cells.Count - 1;
		}

		if (row < 0)
		{
			Debug.LogError("Cell y " + row + " is out of bounds");
			row = 0;
		}

		if (column >= cells[row].Length)
		{
			column = cells[row].Length - 1;
		}

		if (column < 0)
		{
			column = 0;
		}

		return cells[row][column];
	}

	/// <summary>
	/// Appends one row of empty cells, with the width that LevelConfig gives for its index.
	/// </summary>
	private void AddRow()
	{
		int count = cells.Count;
		int numberOfColumnsForRow = LevelConfig.GetNumberOfColumnsForRow(count);
		cells.Add(new Cell[numberOfColumnsForRow]);
		for (int i = 0; i < numberOfColumnsForRow; i++)
		{
			cells[count][i] = new Cell(i, count);
		}
	}

	private void Update()
	{
		Cheats();
	}

	private bool IsWinningByScores()
	{
		return The.level.WinCondition == WinCondition.Scores && score >= The.level.TargetScore;
	}

	/// <summary>
	/// The board rises by max(0, rows - 8.7) units; 11 rows gives 2.3. The target is recomputed
	/// every frame, because rows can change mid-shift. The board moves toward it at LevelShiftSpeed
	/// units per second until it is within 0.0001.
	/// </summary>
	private IEnumerator ShiftLevel()
	{
		if (shiftingLevel)
		{
			yield break;
		}
		shiftingLevel = true;

		// Calculate new shift distance after game logic finished
		float needshiftRows = Mathf.Max(0, GetFilledRowCount() - 8.7f);

		// In dev mode the first shift is applied at once
		if (!ignoreLevelShiftDelay && dev)
		{
			Board.transform.position = originalBoardPosition + new Vector3(0, needshiftRows);
		}
		else
		{
			if (needshiftRows > 0 && !ignoreLevelShiftDelay)
			{
				yield return new WaitForSeconds(delayBeforeLevelShift);
			}

			// Do level shift
			while (true)
			{
				needshiftRows = Mathf.Max(0, GetFilledRowCount() - 8.7f);
				float currentShift = Board.transform.position.y - originalBoardPosition.y;
				if (System.Math.Abs(needshiftRows - currentShift) > 0.0001f)
				{
					Board.transform.position = Vector3.MoveTowards(Board.transform.position, originalBoardPosition + new Vector3(0, needshiftRows),
						Time.deltaTime*LevelShiftSpeed);
				}
				else
				{
					break;
				}
				yield return null;
			}
		}
		
		ignoreLevelShiftDelay = true;
		shiftingLevel = false;
	}

	/// <summary>
	/// Возвращает количество строк сверху игрового поля
	/// Без учета пустых строк в самом конце
	/// </summary>
	private int GetFilledRowCount()
	{
		PackRaw();
		return cells.Count;
	}

	private void Cheats()
	{
		// GlobalLogic.Cheats runs every frame; the keys below work only when the cheats flag is
		// on.
		GlobalLogic.Cheats();
		if (!GlobalSetup.cheats)
		{
			return;
		}

		// The keypad keys multiply or divide the time scale by 1.5 within the clamps. The shift
		// keys set 0.1x or 10x while held and restore 1x on release. A time scale of zero is left
		// untouched.
		if (Utils.GetKeyDown(KeyCode.KeypadPlus))
		{
			Utils.SetTimeScale(Mathf.Clamp(Time.timeScale*1.5f, 0.011f, 99f));
		}
		else if (Utils.GetKeyDown(KeyCode.KeypadMinus))
		{
			Utils.SetTimeScale(Mathf.Clamp(Time.timeScale/1.5f, 0.01f, 100f));
		}

		if (Input.GetKeyDown("left shift") && Math.Abs(Time.timeScale) > 0.0001f)
		{
			Utils.SetTimeScale(0.1f);
		}

		if (Input.GetKeyDown("right shift") && Math.Abs(Time.timeScale) > 0.0001f)
		{
			Utils.SetTimeScale(10f);
		}

		if ((Input.GetKeyUp("left shift") || Input.GetKeyUp("right shift")) && Math.Abs(Time.timeScale) > 0.0001f)
		{
			Utils.SetTimeScale(1f);
		}

		if (Utils.GetKeyDown(KeyCode.F11, false, true))
		{
			SetLose(LostCondition.ManualLost);
		}

		// Setting moves, time and score to their limits makes the next checks in Aiming end the
		// game.
		if (Utils.GetKeyDown(KeyCode.F11))
		{
			moves = MoveLimit;
			passedTime = TimeLimit.GetValue();
			score = The.level.TargetScore;
			GameGui.instance.Sync();
		}

		if (Utils.GetKeyDown(KeyCode.F8))
		{
			Debug.Log("Add money");
			Wealth.Add(WealthType.RUBIES, 1000, TransactionType.Cheats);
		}

		if (Utils.GetKeyDown(KeyCode.F9))
		{
			BoosterAddBall();
		}

		if (Utils.GetKeyDown(KeyCode.F10))
		{
			if (!superAim)
			{
				BoosterAddSuperAim();
			}
			else
			{
				superAim = false;
			}
		}

		if (Utils.GetKeyDown(KeyCode.F7))
		{
			BoosterAddExplosiveBall();
		}
	}

	/// <summary>
	/// Setting gameEnded first makes any repeat call a no-op.
	/// </summary>
	private void StartPinball()
	{
		Debug.Log("Starting pinball");
		if (gameEnded)
		{
			return;
		}

		gameEnded = true;
		pinballEnded = false;
		GameGui.instance.StartPinball();
		SoundUtils.PlaySound(SoundFxManager.instance.pinballStart);
		StartCoroutine(Pinball());
	}

	private Vector3 GetRandomPinballStartPosition()
	{
		return PinballSpawnPoints[Random.Range(0, PinballSpawnPoints.Length)].position;
	}

	/// <summary>
	/// Three stars replays every collected ball, two stars replays half rounded down (7 becomes 3),
	/// and fewer stars replays none.
	/// </summary>
	private int GetBallCountForPinball()
	{
		int stars = ProgressLogic.GetStars(The.level, score);
		switch (stars)
		{
			case 3:
				return collectedBalls.Count;
			case 2:
				return collectedBalls.Count/2;
			default:
				return 0;
		}
	}

	private IEnumerator Pinball()
	{
		int balls = GetBallCountForPinball();

		if (balls > 0)
		{
			// Each replayed ball takes one pinball lock, is moved below the bottom border with
			// zero velocity, and is activated. The phase lasts while any lock is held. After
			// pinballTimeout seconds, EndPinball is called on each remaining ball, 0.5 s apart.
			iTween.MoveTo(Camera.main.gameObject, PinballCameraPlace.position, 0.5f);
			yield return new WaitForSeconds(0.5f);

			int i = 0;
			while (i < balls)
			{
				GameObject ball = collectedBalls[i];
				PinballLock();
				ball.transform.position = new Vector3(ball.transform.position.x,
					BottomBorder.transform.position.y - BottomBorder.transform.lossyScale.y/2 - .3f);
				ball.rigidbody2D.velocity = Vector2.zero;
				ball.transform.localScale = Vector3.one;
				NGUITools.SetActive(ball, true);
				yield return new WaitForSeconds(delayBetweenPinballsSpawn);
				i++;
			}

			float timeout = Time.time + pinballTimeout;
			while (IsPinballLocked())
			{
				if (Time.time > timeout)
				{
					foreach (GameObject ball in collectedBalls)
					{
						if (ball != null)
						{
							CandyObject candy = ball.GetComponent<CandyObject>();
							candy.EndPinball();
							yield return new WaitForSeconds(0.5f);
						}
					}
				}
				yield return null;
			}
		}

		StartCoroutine(WinCoroutine());
	}

	public void OnUsedBooster()
	{
		usedBoosters++;
	}

	/// <summary>
	/// Marks the game ended and waits one second. A level counts as just completed if progress did
	/// not record it before. The score and stats are saved before the popup and the reward.
	/// </summary>
	private IEnumerator WinCoroutine()
	{
		pinballEnded = true;
		gameEnded = true;
		Lock();
		yield return new WaitForSeconds(1f);
		bool justCompleted = false;
		if (The.progress != null)
		{
			if (!The.progress.IsLevelCompleted(The.level))
			{
				justCompleted = true;
			}

			The.progress.SetLevelCompleted(The.level.Campaign, The.level.Index, score);
			int stars = ProgressLogic.GetStars(The.level);
			LevelStat.CollectLevelStat(score, stars, string.Empty, true, !justCompleted, usedBoosters);
		}

		SoundUtils.PlaySound(SoundFxManager.instance.gameWin);
		WinLevelPopup.ShowPopup(ScenesLogic.QuitGame);
		Progress.ApplyReward(The.level, justCompleted);
	}

	/// <summary>
	/// Each Lock must be paired with an Unlock; Aiming hides the aim and waits while the count is
	/// above zero.
	/// </summary>
	public void Lock()
	{
		locked++;
	}

	public void Unlock()
	{
		locked--;
	}

	public bool IsLocked()
	{
		return locked > 0;
	}

	/// <summary>
	/// When rows are trimmed, ShiftLevel runs so the board follows the new row count.
	/// </summary>
	public void Pack()
	{
		if (PackRaw())
		{
			StartCoroutine(ShiftLevel());
		}
	}

	/// <summary>
	/// Removes the bottom row while both it and the row above are empty, keeping at least one row.
	/// For example, filled rows 0 to 3 plus empty rows 4 and 5 lose only row 5.
	/// </summary>
	private bool PackRaw()
	{
		bool result = false;
		while (cells.Count > 1)
		{
			bool empty = true;
			foreach (Cell cell in cells[cells.Count - 1])
			{
				empty = empty && cell.IsEmpty();
			}

			foreach (Cell cell in cells[cells.Count - 2])
			{
				empty = empty && cell.IsEmpty();
			}

			if (empty)
			{
				cells.RemoveAt(cells.Count - 1);
				result = true;
			}
			else
			{
				break;
			}
		}

		return result;
	}

	internal Cell[] GetLeftEmptyCellsList()
	{
		if (cells == null)
		{
			return null;
		}

		return cells[0];
	}

	/// <summary>
	/// Target minus the empty cells in row 0; for example, a target of 10 with 7 empty gives 3. A
	/// value of zero or less meets the EmptyCells win condition.
	/// </summary>
	internal int GetLeftEmptyCells()
	{
		if (cells == null)
		{
			return 0;
		}

		int emptyCells = 0;
		foreach (Cell cell in cells[0])
		{
			if (cell.IsEmpty())
			{
				emptyCells++;
			}
		}

		return The.level.TargetEmptyCells - emptyCells;
	}

	internal bool IsFirstRow(Cell cell)
	{
		return Array.IndexOf(cells[0], cell) > -1;
	}

	/// <summary>
	/// Picks uniformly among colours still present, and falls back to any level colour when none
	/// are.
	/// </summary>
	private ColorKind GenerateBulletColor()
	{
		List<ColorKind> list = new List<ColorKind>();
		foreach (ColorKind item in ballsByColor.Keys)
		{
			if (IsColorPresent(item))
			{
				list.Add(item);
			}
		}

		if (list.Count > 0)
		{
			return list[Random.Range(0, list.Count)];
		}

		return GetRandomColor();
	}

	private bool IsColorPresent(ColorKind color)
	{
		int value;
		return ballsByColor.TryGetValue(color, out value) && value > 0;
	}

	private bool IsWinningByEmptyCells()
	{
		return The.level.WinCondition == WinCondition.EmptyCells && GetLeftEmptyCells() <= 0;
	}

	private int RemainingMoves()
	{
		return MoveLimit - moves;
	}

	/// <summary>
	/// Plays warning sounds at 5 moves left and at 1 move left, then lets every candy react to the
	/// move.
	/// </summary>
	private void MakeMove()
	{
		moves++;
		if (RemainingMoves() == 5)
		{
			SoundUtils.PlaySound(SoundFxManager.instance.ballsRemaining5);
		}
		else if (RemainingMoves() == 1)
		{
			SoundUtils.PlaySound(SoundFxManager.instance.ballsRemainingLast);
		}

		foreach (Cell[] row in cells)
		{
			foreach (Cell cell in row)
			{
				if (cell.candy != null)
				{
					cell.candy.AfterMove();
				}
			}
		}

		GameGui.instance.Sync();
	}

	/// <summary>
	/// The popup receives the base points and the multiplier separately.
	/// </summary>
	public void AddScore(int scores, GameObject context, ColorKind colorKind)
	{
		int multiplier = 1;
		if (doubleScoreMode)
		{
			multiplier = 2;
		}

		score += scores*multiplier;
		GameGui.instance.Sync();
		GuiBase.SpawnColoredText(context.transform.position, scores, (int) colorKind, multiplier);
	}

	/// <summary>
	/// Rotates the queue by one: [A,B,C] becomes [B,C,A], and two bullets simply swap.
	/// </summary>
	public IEnumerator ChangeColor()
	{
		Bullet originFirst = SpareBullets[0];
		SpareBullets.RemoveAt(0);
		SpareBullets.Add(originFirst);
		AssignSpareBullets();
		SetupAim();
		SoundUtils.PlaySound(SoundFxManager.instance.ballSwap);
		yield return new WaitForSeconds(ChangeColorTime);
	}

	public Vector3 GetBulletPosition(int index)
	{
		if (index == 0)
		{
			return Weapon.transform.position;
		}

		// Queued bullets sit at (0.7, 0.1) steps from the anchor, and lower indexes sit farther
		// out. With spareBulletCount 2, index 1 sits at one step from the anchor.
		return SpareBullet.transform.position + new Vector3(0.7f, 0.1f)*(spareBulletCount - index);
	}

	public void BoosterAddMoves(int movesToAdd)
	{
		MoveLimit += movesToAdd;
		Debug.Log("Now moves: " + MoveLimit);
		GameGui.instance.Sync();
	}

	public void BoosterAddBall()
	{
		// Raises the queue length and fills the new slot at once.
		spareBulletCount++;
		FillSpareColors();
	}

	public void BoosterAddSuperAim()
	{
		superAim = true;
		SetupAim();
	}

	public void BoosterAddExplosiveBall()
	{
		// Replaces the loaded bullet with an explosive one and destroys the old bullet.
		Bullet bullet = SpareBullets[0];
		GameObject prefab = GamePrefabs.instance.GetPrefab(ItemKind.Explosive, ColorKind.Random, true);
		GameObject explosiveObject =
			Instantiate(prefab, BulletSpawn.transform.position, Quaternion.Euler(0f, 0f, angle)) as GameObject;
		Bullet explosive = explosiveObject.GetComponent<Bullet>() ?? explosiveObject.AddComponent<Bullet>();
		explosive.Type = ItemKind.Explosive;
		SpareBullets[0] = explosive;
		Destroy(bullet.gameObject);
		AssignSpareBullets();
	}

	public void AddCollectedBall(GameObject ball)
	{
		collectedBalls.Add(ball);
	}

	/// <summary>
	/// Aiming waits for this count to reach zero before the AddMoves popup and at the end of the
	/// game.
	/// </summary>
	public void IncObject()
	{
		flyObjectCount++;
	}

	public void DecObject()
	{
		flyObjectCount--;
	}

	/// <summary>
	/// Only records the condition; Aiming acts on it after the current move.
	/// </summary>
	public void SetLose(LostCondition condition)
	{
		alreadyLosed = condition;
	}

	public void PinballUnlock()
	{
		pinballLock--;
	}

	public void PinballLock()
	{
		pinballLock++;
	}

	private bool IsPinballLocked()
	{
		return pinballLock > 0;
	}

	public void OnEmptyCell(Cell cell)
	{
		// Only cells in the top row update the star display.
		if (IsFirstRow(cell))
		{
			GameGui.instance.SyncStarCount(cell);
		}
	}

	public void CastBooster(SpellKind spellKind)
	{
		The.progress.CastBooster(spellKind);
	}

	/// <summary>
	/// The additional-ball spell is limited by maxSpareBulletCount. Super aim is unavailable while
	/// it is active, and the explosive ball is unavailable when the loaded bullet is already
	/// special.
	/// </summary>
	public bool IsSpellAvailable(SpellKind spell)
	{
		switch (spell)
		{
			case SpellKind.AdditionalBall:
				return spareBulletCount < maxSpareBulletCount;
			case SpellKind.SuperAim:
				return !superAim;
			case SpellKind.ExplosiveBall:
				return SpareBullets.Count > 0 && !SpareBullets[0].IsSpecial();
			default:
				return true;
		}
	}

	public bool IsGamePlaying()
	{
		return gameStarted && !gameEnded;
	}

	/// <summary>
	/// Does nothing when no game instance is registered; the same holds for Pause.
	/// </summary>
	public static void Unpause()
	{
		if (The.gameLogic != null)
		{
			The.gameLogic.Paused = false;
		}
	}

	public static void Pause()
	{
		if (The.gameLogic != null)
		{
			The.gameLogic.Paused = true;
		}
	}

	/// <summary>
	/// Applies the skin before the menu draws.
	/// </summary>
	private void OnGUI()
	{
		GUI.skin = skin;
		ServerLevels.InGameMenu();
	}
}
