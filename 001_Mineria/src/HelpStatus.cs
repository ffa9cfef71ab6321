using System;
using fastJSON;

/// <summary>
/// A guild help request's progress: helps received of the limit, until it expires, and who has
/// helped.
/// </summary>
public sealed class HelpStatus
{
    [SerializedName("A")]
    public int HelpReceived;

    [SerializedName("B")]
    public int HelpLimit;

    [SerializedName("C")]
    public DateTime ExpiresAt;

    [SerializedName("D")]
    public string[] Helpers;

    public bool IsAlreadyHelped(string userId)
    {
        return Helpers != null && Array.IndexOf(Helpers, userId) >= 0;
    }
}
