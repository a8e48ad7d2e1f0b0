/// <summary>
/// A plain coloured ball with no behaviour beyond its colour.
/// </summary>
public class NormalCandy : BaseColorCandy
{
}
