/*
 * A pair of Unity Vector3 positions, a start and an end.
 */
using UnityEngine;
public interface IVectorPair {
    Vector3 StartPosition { get; }
    Vector3 EndPosition { get; }
}
