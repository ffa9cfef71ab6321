using System;

namespace Mineria.WinRT
{
    public class ReceivedPushNotification
    {
        public string Type;
        public string Content;
        public bool Cancel;
    }

    public class RemoteNotification
    {
        /// <summary>
        /// The completion handler runs synchronously with a null channel and null error, so callers
        /// see neither success nor failure; notificationHandler is never called.
        /// </summary>
        public static void CreatePushNotificationChannelForApplication(Action<string, Exception> completionHandler, Action<ReceivedPushNotification> notificationHandler)
        {
            string channelUri = null;
            Exception error = null;
            if (completionHandler != null)
            {
                completionHandler.Invoke(channelUri, error);
            }
        }
    }
}
