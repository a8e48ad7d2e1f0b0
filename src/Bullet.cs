using UnityEngine;

/// <summary>
/// A loaded or spare ball. Launched, it flies along its rotation in steps of 1/30 unit, traced as
/// GameLogic.CanShoot traces a shot, so that it lands where the aim and the bot say.
/// </summary>
public class Bullet : MonoBehaviour
{
	/// <summary>
	/// Units a second
	/// </summary>
	private const float Speed = 15f;

	public ColorKind Color;

	public ItemKind Type = ItemKind.Normal;

	private bool launched;

	private Vector2 step;

	public bool IsSpecial()
	{
		return Type != ItemKind.Normal;
	}

	public void SetInitialPosition(int index)
	{
		transform.position = The.gameLogic.GetBulletPosition(index);
	}

	public void Launch()
	{
		launched = true;
		step = transform.rotation*new Vector3(0f, 1f/30);
	}

	private void Update()
	{
		GameLogic game = The.gameLogic;
		if (!launched || game.Paused)
		{
			return;
		}

		Vector2 position = transform.position;
		for (int i = Mathf.RoundToInt(Speed*30*Time.deltaTime); i > 0; i--)
		{
			if (game.MoveAndReflect(ref position, step))
			{
				step.x = -step.x;
			}

			foreach (Collider2D collider2D in Physics2D.OverlapCircleAll(position, GameLogic.BallRadius))
			{
				if (collider2D.gameObject.layer == LayerMask.NameToLayer("Candy") ||
					collider2D.gameObject.layer == LayerMask.NameToLayer("Ceil"))
				{
					transform.position = position;
					game.LandCandy(position, Color, Type, collider2D.gameObject, step);
					Destroy(gameObject);
					return;
				}
			}
		}

		transform.position = position;
	}
}
