/*
 * Two static helpers open a text input dialog under the dialog root and send its text to the
 * server. One posts a broadcast and takes the next allowed broadcast time from the reply. The
 * other edits the recruiting message and stores it locally once accepted. Both attach their
 * listener before returning the dialog, and their reply handlers run on the main thread.
 */
using Mineria.GUI;
using Mineria.Network;

/// <summary>
/// Sends a broadcast to every member of the guild; the next one waits for the server's cooldown.
/// </summary>
public static class GuildBroadcastDialog
{
    public static TextInputDialog Show(Guild guild)
    {
        // The dialog starts empty; nothing is prefilled for a broadcast.
        TextInputDialog dialog = UIDialog.CreateDialog<TextInputDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990708550), Localization.Get("GuildBroadcastTitle"), string.Empty);
        dialog.AddListener(delegate(TextInputDialog input) {
            // Null or empty text sends nothing.
            if (!string.IsNullOrEmpty(input.Text())) {
                GuildJoinRequest request = new GuildJoinRequest();
                request.GuildId = guild.Id;
                request.SetMessage(input.Text());
                new CommandRequest928().Send(request).SetMainThreadHandler(delegate(GuildResponse response, Message message) {
                    // Only NextBoradcast is copied from the reply, and only when GuildData came
                    // back.
                    if (BaseResponse.SUCCESS(response) && response.GuildData != null) {
                        guild.NextBoradcast = response.GuildData.NextBoradcast;
                    }
                });
            }
        });
        return dialog;
    }
}

/// <summary>
/// Edits the guild's recruiting message; the guild keeps it once the server accepts it.
/// </summary>
public static class GuildModifyDialog
{
    public static TextInputDialog Show(Guild guild)
    {
        // The dialog is prefilled with the current message, so the player edits it in place.
        TextInputDialog dialog = UIDialog.CreateDialog<TextInputDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990708550), Localization.Get("GuildRecruitMessageTitle"), guild.RecruitMessage);
        dialog.AddListener(delegate(TextInputDialog input) {
            string text = input.Text();
            // A null or unchanged text sends nothing, while an emptied message is still sent.
            if (text != null && text != guild.RecruitMessage) {
                GuildJoinRequest request = new GuildJoinRequest();
                request.GuildId = guild.Id;
                request.SetMessage(text);
                new GuildJoinApi().Send(request).SetMainThreadHandler(delegate(GuildResponse response, Message message) {
                    if (BaseResponse.SUCCESS(response)) {
                        // text is the captured value that was sent, not a value read back from the
                        // reply.
                        guild.RecruitMessage = text;
                    }
                });
            }
        });
        return dialog;
    }
}
