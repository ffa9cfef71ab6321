/// <summary>
/// Contract with a single parameterless OnUpdate callback for implementers to run.
/// </summary>
public interface IUpdatable {
    void OnUpdate();
}
