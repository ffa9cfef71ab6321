/// <summary>
/// Two-finger gesture state of the camera: zooming, locked into a pan, or not yet moved.
/// </summary>
public enum ZoomGestureState
{
	kStationary,
	kZoom,
	kLocked
}
