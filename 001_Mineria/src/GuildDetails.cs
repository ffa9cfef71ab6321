/// <summary>
/// Guild permission bits, as Player.GuildPermissions holds them.
/// </summary>
public static class GuildDetails
{
    public enum PerMissions
    {
        CanRemoveOtherMembers = 8,
    }
}
