using System.Collections;
using UnityEngine;

/// <summary>
/// The base of every ball. A ball sits in its cell until it burns or drops; a dropped ball falls until it
/// passes below the bottom border, where it is collected and hidden. A collected ball that the game
/// activates again plays in pinball until it leaves the pinball bounds.
/// </summary>
public class CandyObject : MonoBehaviour
{
	private const int PinballPoints = 50;

	/// <summary>
	/// A chained ball ignores its neighbours' events.
	/// </summary>
	public bool chain;

	internal Cell Cell;

	protected bool burning;

	private bool falling;

	private bool collected;

	private bool inPinball;

	public virtual ColorKind GetColor()
	{
		return ColorKind.Random;
	}

	public virtual void AfterStart()
	{
	}

	public virtual void AfterMove()
	{
	}

	/// <summary>
	/// True: the hit is taken.
	/// </summary>
	public virtual bool OnPreHit()
	{
		return true;
	}

	public virtual void OnHit(CandyObject bullet)
	{
	}

	public virtual void OnConnectNeighbour(CandyObject candy)
	{
	}

	public virtual void OnConnectNeighbourAfterCheckBurn(CandyObject candy)
	{
	}

	public void OnNeighbourConnectAnimation(Vector3 forcePosition)
	{
		if (Cell != null)
		{
			StartCoroutine(Push(forcePosition));
		}
	}

	/// <summary>
	/// A short push away from the force point, in board coordinates, and back.
	/// </summary>
	private IEnumerator Push(Vector3 forcePosition)
	{
		Vector3 home = Cell.localPosition;
		transform.localPosition = home + (Vector3) (((Vector2) (home - forcePosition)).normalized*0.1f);
		yield return new WaitForSeconds(0.1f);
		if (Cell != null)
		{
			transform.localPosition = home;
		}
	}

	/// <summary>
	/// Leaves the cell and disappears after a short animation; the game is locked until it is gone.
	/// </summary>
	public virtual void BurnCoroutine()
	{
		burning = true;
		LeaveCell();
		The.gameLogic.Lock();
		StartCoroutine(Burn());
	}

	private IEnumerator Burn()
	{
		for (float scale = 1f; scale > 0f; scale -= 0.25f)
		{
			transform.localScale = Vector3.one*scale;
			yield return new WaitForSeconds(0.05f);
		}

		The.gameLogic.Unlock();
		Destroy(gameObject);
	}

	public void Drop()
	{
		LeaveCell();
		falling = true;
		gameObject.rigidbody2D.isKinematic = false;
		The.gameLogic.IncObject();
	}

	private void Update()
	{
		GameLogic game = The.gameLogic;
		if (falling && transform.position.y < game.BottomBorder.position.y)
		{
			falling = false;
			collected = true;
			game.AddCollectedBall(gameObject);
			gameObject.SetActive(false);
			game.DecObject();
		}
		else if (inPinball && Vector2.Distance(transform.position, game.pinballBoundsCenter) > game.pinballBoundsRadius)
		{
			EndPinball();
		}
	}

	private void OnEnable()
	{
		inPinball = collected;
	}

	public void EndPinball()
	{
		if (!inPinball)
		{
			return;
		}

		inPinball = false;
		The.gameLogic.AddScore(PinballPoints, gameObject, GetColor());
		The.gameLogic.PinballUnlock();
		Destroy(gameObject);
	}

	private void LeaveCell()
	{
		if (Cell == null)
		{
			return;
		}

		Cell cell = Cell;
		cell.candy = null;
		Cell = null;
		if (this is BaseColorCandy)
		{
			The.gameLogic.DecBallsByColor(GetColor());
		}

		GetComponent<Collider2D>().enabled = false;
		The.gameLogic.OnEmptyCell(cell);
	}
}
