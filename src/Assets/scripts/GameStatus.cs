/// <summary>
/// Six states numbered in declaration order; ready, at 0, is the default value.
/// </summary>
public enum GameStatus
{
	ready,
	running,
	pause,
	resume,
	toOver,
	over,
}
