/// <summary>
/// An int in a struct of its own; the value is held plainly.
/// </summary>
public struct pint
{
	private int value;

	public int GetValue()
	{
		return value;
	}

	public override string ToString()
	{
		return value.ToString();
	}

	public static implicit operator pint(int value)
	{
		pint result = new pint();
		result.value = value;
		return result;
	}

	public static implicit operator int(pint p)
	{
		return p.value;
	}
}
