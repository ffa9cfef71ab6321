/// <summary>
/// Any object with a single parameterless Execute action.
/// </summary>
public interface IExecutable {
    void Execute();
}
