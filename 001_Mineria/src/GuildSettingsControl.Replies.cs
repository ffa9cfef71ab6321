/*
 * Handles guild settings edits. A new description is sent to the server and stored locally once it
 * is accepted. Power level and join type changes are put back to their earlier values when the
 * server refuses them.
 */
using Mineria.Network;

public sealed partial class GuildSettingsControl {
    private sealed partial class DescriptionDialogScope {
        /// <summary>
        /// A changed text is sent; the guild keeps the new description once the server accepts it.
        /// </summary>
        internal void OnTextEntered(TextInputDialog input) {
            // A null or unchanged text sends nothing, while an emptied description differs and is
            // sent.
            string text = input.Text();
            if (text != null && text != owner._guildDialog.Data.Description) {
                GuildInfoRequest2 request = new GuildInfoRequest2();
                GuildJoinRequest netRequest = new GuildJoinRequest();
                netRequest.GuildId = owner._guildDialog.Data.Id;
                // The description travels in Message, the same field the broadcast and recruit
                // requests use.
                netRequest.Message = text;
                request.Send(netRequest).SetMainThreadHandler(delegate(GuildResponse response, Message message) {
                    if (BaseResponse.SUCCESS(response)) {
                        // text is captured by the handler, so the stored value is exactly the one
                        // that was sent.
                        owner._guildDialog.Data.Description = text;
                    }
                });
            }
        }
    }

    private sealed partial class PowerLevelScope {
        /// <summary>
        /// A refused change puts the previous level back.
        /// </summary>
        internal void OnResponse(GuildResponse response, Message message) {
            if (!BaseResponse.SUCCESS(response)) {
                owner._guildDialog.Data.PowerLvRequired = selectedLevel;
            }
        }
    }

    private sealed partial class JoinTypeScope {
        internal void OnResponse(GuildResponse response, Message message) {
            if (!BaseResponse.SUCCESS(response)) {
                // The same rollback as the power level: a refused change restores
                // selectedJoinType.
                owner._guildDialog.Data.JoinType = selectedJoinType;
            }
        }
    }
}
