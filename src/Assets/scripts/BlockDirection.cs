/// <summary>
/// Four explicitly numbered directions, 0 to 3, plus none, which implicitly takes 4.
/// </summary>
public enum BlockDirection
{
	north = 0,
	east = 1,
	south = 2,
	west = 3,
	none
}
