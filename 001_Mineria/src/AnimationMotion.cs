/// <summary>
/// The eight compass facings of a unit animation, as the animation labels name them.
/// </summary>
public static class AnimationMotion
{
	public const string S = nameof(S);
	public const string SW = nameof(SW);
	public const string W = nameof(W);
	public const string NW = nameof(NW);
	public const string N = nameof(N);
	public const string NE = nameof(NE);
	public const string E = nameof(E);
	public const string SE = nameof(SE);
}
