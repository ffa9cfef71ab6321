/*
 * Wraps a fixed Fix64Point so it can be passed wherever IPositioned is expected.
 */
using Mineria.Data;

public sealed class FixedPositionObject : IPositioned
{
	private Fix64Point _position;

	public FixedPositionObject(Fix64Point position)
	{
		_position = position;
	}

	public Fix64Point Position
	{
		get
		{
			return _position;
		}
	}
}
