/*
 * Request body for mail calls: a mail item under A and a starred flag under B.
 */
using Mineria.Network;
using fastJSON;

public sealed class MailRequest : BaseRequest
{
    [SerializedName("A")] public MailItem Mail;
    [SerializedName("B")] public bool Starred;
}
