/// <summary>
/// The eight compass facings of a unit animation.
/// </summary>
public enum AnimationMotion
{
	S,
	SW,
	W,
	NW,
	N,
	NE,
	E,
	SE
}
