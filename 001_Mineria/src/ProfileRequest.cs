using fastJSON;
using Mineria.Network;

public sealed class ProfileRequest : BaseRequest
{
    /// <summary>
    /// Fields are serialized under these one-letter keys, so each key must stay unchanged when a
    /// field is renamed.
    /// </summary>
    [SerializedName("A")]
    public MailMessage Profile;

    public ProfileRequest() { }
}
