/// <summary>
/// Four material values, implicitly numbered 0 to 3 in declaration order.
/// </summary>
public enum BlockMaterial
{
	temple,
	stone,
	stoneBridge,
	wood
}
