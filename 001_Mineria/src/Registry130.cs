/*
 * Ties request id 130 and the "/guild/postGMMessage" path to its payload and response types.
 */
using UnityEngine;

public sealed class Registry130 : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public Registry130()
        : base(130, "/guild/postGMMessage")
    {
    }
}
