public sealed partial class PlayerActionDialog
{
    private sealed partial class PlayerContext
    {
        /// <summary>
        /// As in ProfileActionDialog: grayed when the user has no guild or the player has one.
        /// </summary>
        internal void ConfigureButton(UnityEngine.GameObject go)
        {
            go.Grayscale(Player.Current.GuildInfo == null || player.GuildInfo != null);
        }
    }
}
