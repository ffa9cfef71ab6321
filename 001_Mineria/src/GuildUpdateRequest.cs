/// <summary>
/// Request with code 703 that suppresses error display and sends every response to one static
/// handler on the main thread. The handler acts only when the response succeeds and the player has
/// a current guild. It then reads efq as a bit set: bits 1, 2, 4 and 16 each trigger a separate
/// update, and bit 8 chooses the text and box used for the efr notice.
/// </summary>
public sealed class GuildUpdateRequest : RequestBase<ChatHistoryRequest, tf> {
    private static RequestBase<ChatHistoryRequest, tf>.ResponseHandler responseHandler;

    public GuildUpdateRequest() : base(703, "guild_info_leave.php") {
        SetShowErrors(false);
        // Created on first construction and reused by every later instance.
        if (responseHandler == null) {
            responseHandler = new RequestBase<ChatHistoryRequest, tf>.ResponseHandler(ClearGuildInfoState);
        }
        SetMainThreadHandler(responseHandler);
    }

    private static void ClearGuildInfoState(tf response, Message request) {
        // Bits are tested independently. For example, efq = 6 (2 | 4) copies efp into
        // ApplicantCount, relays out and marks the guild dirty, all in one response.
        if (Mineria.Network.BaseResponse.SUCCESS(response) && Player.Current.CurrentGuild != null) {
            if ((response.efq & 1) > 0) {
                Player.Current.CurrentGuild.NotifyStateChanged();
            }
            if ((response.efq & 2) > 0) {
                Player.Current.CurrentGuild.ApplicantCount = response.efp;
                Player.Current.CurrentGuild.NotifyLayoutChanged();
            }
            if ((response.efq & 4) > 0) {
                Player.Current.CurrentGuild.MarkDirty();
            }
            if ((response.efq & 16) > 0) {
                // Bit 16 updates Player.Current.GuildInfo rather than CurrentGuild, copying name,
                // short code and CoA from efu.
                Player.Current.GuildInfo.GuildName = response.efu.GuildName;
                Player.Current.GuildInfo.GuildShortCode = response.efu.GuildShortCode;
                Player.Current.GuildInfo.CoA = response.efu.CoA;
            }
            if (response.efr != null) {
                string disasterMessage = null;
                // Bit 8 picks both the format key and whether brw or brx shows it; both formats
                // take efs first and efr.NameWithRegion second.
                if ((response.efq & 8) > 0) {
                    disasterMessage = string.Format(Localization.Get("UI_290866"), (object)response.efs, (object)response.efr.NameWithRegion);
                }
                else {
                    disasterMessage = string.Format(Localization.Get("UI_290865"), (object)response.efs, (object)response.efr.NameWithRegion);
                }

                if ((response.efq & 8) > 0) {
                    MessageBox.brw(disasterMessage);
                }
                else {
                    MessageBox.brx(disasterMessage);
                }
            }
            if (response.eft != null) {
                // When eft is present, the notice is shown, the guild's Gifts are replaced and
                // Player.Current.kkt() runs, in that order.
                MessageBox.brv(Localization.Get("UI_290870"));
                Player.Current.CurrentGuild.Gifts = response.eft;
                Player.Current.kkt();
            }
        }
    }
}
