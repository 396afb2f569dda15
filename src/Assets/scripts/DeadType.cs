/// <summary>
/// none is 0, so it is the default value; eight other cases follow it.
/// </summary>
public enum DeadType
{
	none,
	stumble,
	foot,
	edge,
	gapWater,
	gapHit,
	turnWater,
	head,
	cut,
}
