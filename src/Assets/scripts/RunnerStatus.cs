/// <summary>
/// Four states numbered 0 to 3; run, at 0, is the default value.
/// </summary>
public enum RunnerStatus
{
	run,
	jump,
	slide,
	dead,
}
