/// <summary>
/// Linked balls of a colour burn together: a burning one marks its colour, and GameLogic then kills the rest.
/// </summary>
public class LinkedCandy : BaseColorCandy
{
	public override void BurnCoroutine()
	{
		The.gameLogic.toBurnLinkedCandies.Add(color);
		base.BurnCoroutine();
	}

	/// <summary>
	/// Burns it without points.
	/// </summary>
	public void Kill()
	{
		BurnCoroutine();
	}
}
