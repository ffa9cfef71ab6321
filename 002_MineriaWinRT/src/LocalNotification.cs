using System;

namespace Mineria.WinRT
{
    /// <summary>
    /// Scheduling, cancelling and badge calls are no-ops; the fields are only carried data.
    /// </summary>
    public class LocalNotification
    {
        public static void ScheduleNotification(LocalNotification notify)
        {
        }

        public static void ClearBadge()
        {
        }

        public static void CancelNotification(string id)
        {
        }

        public static void CanceAllNotifications()
        {
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must null-check before iterating.
        /// </summary>
        public static string[] GetAllNotificationIDs()
        {
            string[] notifications = null;
            return(notifications);
        }

        public string Id;
        public string Content;
        public string Image;
        public DateTime Due;
    }
}
