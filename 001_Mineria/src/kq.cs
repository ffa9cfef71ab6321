/// <summary>
/// The client-config request of the login chain; errors are left to its handler.
/// </summary>
public sealed class kq : RequestBase<di, kg>
{
    public kq() : base(8, "config")
    {
        SetShowErrors(false);
    }
}
