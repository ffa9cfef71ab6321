/*
 * Read-only pair of start and end positions, both fixed at construction and exposed through
 * IVectorPair.
 */
using UnityEngine;

public sealed class MoveSegment : IVectorPair
{
    private Vector3 _start;
    private Vector3 _end;

    public MoveSegment(Vector3 start, Vector3 end)
    {
        _start = start;
        _end = end;
    }

    public Vector3 StartPosition
    {
        get { return _start; }
    }

    public Vector3 EndPosition
    {
        get { return _end; }
    }
}
