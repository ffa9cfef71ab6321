public sealed partial class ProfileActionDialog {
    private sealed partial class SystemMessageContext {
        internal void ayt() {
            // The open profile dialog is closed first, and this context's message then opens in a
            // description dialog in its place.
            Mineria.GUI.UIDialog.CloseDialogOfType(typeof(ProfileActionDialog));
            DescriptionDialog.Show(message);
        }
    }

    private sealed partial class MessageContext {
        internal void ayv() {
            // Same order as SystemMessageContext.ayt: close the profile dialog, then show the
            // message.
            Mineria.GUI.UIDialog.CloseDialogOfType(typeof(ProfileActionDialog));
            DescriptionDialog.Show(message);
        }

        /// <summary>
        /// A message already read shows its button grayed.
        /// </summary>
        internal void ayv(UnityEngine.GameObject button) {
            button.Grayscale(message.IsRead);
        }
    }
}
