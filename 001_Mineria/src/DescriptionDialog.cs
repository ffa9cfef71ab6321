/*
 * Builds an edit dialog for one MailMessage. Initialization looks up the child widgets, fills the
 * input with the message's Description, and writes a header from the sender lookup, Category and
 * Rank. Input changes and a click listener both go to gxh callbacks on one shared context object.
 * Show creates the dialog through CreateDialog and passes the message along. _DestroyDialog tears
 * down the icon view before the base teardown runs.
 */
using UnityEngine;
using Mineria.GUI;
using SH.Model;
using fastJSON;


public sealed partial class DescriptionDialog : UIDialog {
    private lk iconView;

    private UIInput descriptionInput;
    private UILabel describeLabel;

    public DescriptionDialog() {}

    protected void _InitializeDialog(MailMessage a) {
      // The context holds both the message and this dialog, so the callbacks registered below can
      // reach both of them.
      var context = new DialogContext();
      context.target = a;
      context.dialog = this;
      _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
      _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
      _position = Mineria.GUI.UIDialog.DefaultPosition.Upper;

      this.iconView = new lk(this.DialogObject.GetChild(StringTable.Get2(1990665727)), a);
      this.descriptionInput = this.DialogObject.GetChild<UIInput>(StringTable.Get2(1990702797));
      this.describeLabel = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990662388));

      this.descriptionInput.onChange.Add(new EventDelegate(new EventDelegate.Callback(context.gxh)));

      this.descriptionInput.value = a.Description;

      // The header format gets three values: the sender's ffx from ContinentRegistry.Current.igr,
      // then Category, then Rank.
      this.DialogObject.GetChild<UILabel>(new string[] {StringTable.Get2(1990669363), StringTable.Get2(1990719329)}).text = string.Format(StringTable.Get2(1990665601), ContinentRegistry.Current.igr(a.Sender).ffx, a.Category, a.Rank);

      // Clicks go to a gxh overload on the same context that receives onChange.
      this.DialogObject.GetEventListener(StringTable.Get2(1990659467)).onClick = new UIEventListener.VoidDelegate(context.gxh);

      // Only y is replaced; x and z are kept. For example, a UI height of 1080 puts the dialog at
      // y = 180.
      this.DialogObject.transform.localPosition = new Vector3(this.DialogObject.transform.localPosition.x, StorageHelper.GetUiSize().y / 6, this.DialogObject.transform.localPosition.z);
    }



    protected override void _DestroyDialog() {
      // Releases the icon view first; the base class then destroys the dialog object.
      ReferenceUtil.DestroyAndClear(ref this.iconView);
      base._DestroyDialog();
    }

    /// <summary>
    /// Creates the dialog under DialogRoot.kiu() with a fixed string and forwards the message as
    /// the single init argument.
    /// </summary>
    public static DescriptionDialog Show(MailMessage a) {
      return UIDialog.CreateDialog<DescriptionDialog>(DialogRoot.kiu(), StringTable.Get2(1990665641), a);
    }

    private sealed partial class DialogContext {
        /// <summary>
        /// The message being edited; it is the same object whose Description fills the input.
        /// </summary>
        internal MailMessage target;
        internal DescriptionDialog dialog;

        internal sealed class TextContext {
            internal string text;
            internal DialogContext context;
        }
    }
}
