using System;

/// <summary>
/// A coding or cipher operation that cannot go on: wrong lengths, bad padding, short buffers.
/// </summary>
public class OperationException : Exception
{
    public OperationException(string message) : base(message)
    {
    }
}
