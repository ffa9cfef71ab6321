/*
 * Ties request id 915 and the "/guild/getGMessage" path to its payload and response types.
 */
using UnityEngine;

public sealed class Registry915 : RequestBase<GuildJoinRequest, GuildResponse>
{
    public Registry915()
        : base(915, "/guild/getGMessage")
    {
    }
}
