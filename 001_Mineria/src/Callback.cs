/// <summary>
/// Generic one-argument callback that takes a value of type T and returns nothing.
/// </summary>
public delegate void Callback<T>(T value);
