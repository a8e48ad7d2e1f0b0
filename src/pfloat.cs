/// <summary>
/// A float in a struct of its own; the value is held plainly.
/// </summary>
public struct pfloat
{
	private float value;

	public static implicit operator pfloat(float value)
	{
		pfloat result = new pfloat();
		result.value = value;
		return result;
	}

	public static implicit operator float(pfloat p)
	{
		return p.value;
	}
}
