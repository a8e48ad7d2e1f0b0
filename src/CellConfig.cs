using System;

[Serializable]
public class CellConfig
{
	/// <summary>
	/// The first real colour in ColorKind, after Random.
	/// </summary>
	public const int ColorOffset = (int) ColorKind.Red;

	public ItemKind startItem;

	public ColorKind startColor;
}
