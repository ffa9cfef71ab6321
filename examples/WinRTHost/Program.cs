/*
 * Calls each Mineria.WinRT entry point once, in a fixed order, and writes what comes back to the
 * console: clipboard, device facts, local notifications, the push channel, text input and the
 * embedded web browser. Nothing is checked beyond the calls returning.
 */
using System;
using Mineria.WinRT;

// Plays the part of the game's Windows build, which loads MineriaWinRT as a plug-in.
public static class Program
{
    public static void Main()
    {
        ClipboardUtils.SetText("clipboard text");
        Console.WriteLine("ClipboardUtils.SetText: done");

        Console.WriteLine("DeviceInfo.IsRemoteDesktop: " + DeviceInfo.IsRemoteDesktop);
        Console.WriteLine("DeviceInfo.IsRunningOnWPEmulator: " + DeviceInfo.IsRunningOnWPEmulator);
        Console.WriteLine("DeviceInfo.DeviceID: \"" + DeviceInfo.DeviceID + "\"");

        LocalNotification note = new LocalNotification();
        note.Id = "1";
        note.Content = "content";
        note.Due = DateTime.Now.AddMinutes(5);
        // The notification is scheduled, then cancelled by its Id, then all are cancelled and the
        // badge cleared, so the ID list printed next reflects all of those calls.
        LocalNotification.ScheduleNotification(note);
        LocalNotification.CancelNotification(note.Id);
        LocalNotification.CanceAllNotifications();
        LocalNotification.ClearBadge();
        string[] ids = LocalNotification.GetAllNotificationIDs();
        // A null array prints as the word null; string.Join would throw on it.
        Console.WriteLine("LocalNotification.GetAllNotificationIDs: " + (ids == null ? "null" : string.Join(",", ids)));

        // The first callback prints the channel URI and the error, showing null as null; the
        // second prints the content of each push it is given.
        RemoteNotification.CreatePushNotificationChannelForApplication(
            (uri, error) => Console.WriteLine("RemoteNotification channel: " + (uri ?? "null") + ", error: " + (error == null ? "null" : error.Message)),
            push => Console.WriteLine("RemoteNotification push: " + push.Content));

        TextInput input = new TextInput();
        input.Open("text", text => Console.WriteLine("TextInput completed: " + text));
        input.Close();
        Console.WriteLine("TextInput.Open/Close: done");

        // The using block disposes the browser on leaving it, so the last line prints after
        // Dispose.
        using (WebBrowser browser = new WebBrowser())
        {
            browser.MarginTopPercent = 10;
            browser.MarginLeftPercent = 5;
            browser.MarginRightPercent = 5;
            browser.MarginBottomPercent = 10;
            browser.OpenUrl("about:blank");
            browser.Show(true);
            Console.WriteLine("WebBrowser margins: " + browser.MarginTopPercent + " " + browser.MarginLeftPercent + " " + browser.MarginRightPercent + " " + browser.MarginBottomPercent);
        }
        Console.WriteLine("WebBrowser.Dispose: done");
    }
}
