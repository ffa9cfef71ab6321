/*
 * Drop-down notification that slides and fades in, then fades out and closes itself. Setup places
 * the dialog at a quarter of the UI height and tweens it to 3.1/8 of that height over 0.15 s; for
 * a UI 720 high, that is 180 to 279. A coroutine on the label waits 5 s, fades out over 0.5 s and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using Mineria.GUI;
using Mineria.Network;

using Mineria.Utils;
using SH.GUI;
using UnityEngine;

/// <summary>
/// This dialog is used to display a non-interactive dropdown notification.
/// It disappears automatically after 5 seconds;
/// </summary>
public sealed partial class TimedNotificationDialog : UIDialog, IPersistentNotificationDialog
{
    public TimedNotificationDialog()
    {
    }

    private void _InitializeDialog(string notification)
    {
        _backgroundMode = BackgroundMode.Touchable;
        _fullScreenEffect = FullScreenEffect.Disabled;

        UILabel notificationLabel = this.GetChildComponent<UILabel>("Message");
        notificationLabel.text = notification;
        notificationLabel.StartCoroutine(DisplayNotification());

        Vector2 displaySize = StorageHelper.GetUiSize();
        Vector3 center = this.DialogObject.transform.localPosition;
        this.DialogObject.transform.localPosition = new Vector3(0f, displaySize.y / 4f, center.z);

        TweenPosition.Begin(this.DialogObject, 0.15f, new Vector3(0f, displaySize.y / 8f * 3.1f, center.z)).AddOnFinished
        (
            delegate
            {
                OnSlideInFinished(displaySize, center);
            }
        );

        TweenAlpha.Begin(this.DialogObject, 0.15f, 1f).from = 0f;

        // Showing pending message boxes is deferred to the update loop rather than run during
        // setup.
        Mineria.Utils.UpdateManager.BeginInvoke(new Action(MessageBox.ShowPending));
    }

    System.Collections.IEnumerator DisplayNotification()
    {
        yield return new WaitForSeconds(5f);

        // The dialog may already be disposed when the wait ends, so the fade runs only while its
        // object still exists.
        if (!this.IsDisposed && this.DialogObject)
        {
            TweenAlpha.Begin(this.DialogObject, 0.5f, 0f);
        }

        yield return new WaitForSeconds(0.5f);

        this.CloseDialog();
    }

    public static TimedNotificationDialog Open(string message)
    {
        return CreateDialog<TimedNotificationDialog>(DialogRoot.GetInstance(), StringTable.Get2(1990670042), message);
    }
}
