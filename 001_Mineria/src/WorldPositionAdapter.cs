/*
 * Presents a positioned object as a start and end pair. Both are the same world point converted
 * from its tile position, so the pair describes no movement.
 */
using UnityEngine;

public sealed class WorldPositionAdapter: IVectorPair {
	private IPositioned _target;
	public WorldPositionAdapter( IPositioned target ) {
		this._target = target;
	}

	public Vector3 StartPosition {
		get {
			return CoordinateConverter.TileToWorld( (Vector2)_target.Position );
		}
	}

	public Vector3 EndPosition {
		get {
			return StartPosition;
		}
	}
}
