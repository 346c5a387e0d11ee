/// <summary>
/// What a SplineWalker does at the end of its spline: stop there, start again from the
/// beginning, or turn back.
/// </summary>
public enum SplineWalkerMode
{
	Once,
	Loop,
	PingPong
}
