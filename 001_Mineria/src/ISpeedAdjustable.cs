/// <summary>
/// Anything whose speed can be set with a float.
/// </summary>
public interface ISpeedAdjustable {
    void SetSpeed(float speed);
}
