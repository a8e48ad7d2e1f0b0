/// <summary>
/// When it lands, GameLogic burns it with its two rings of neighbours.
/// </summary>
public class ExplosiveCandy : CandyObject
{
}
