// Stand-in for Area730's Android local notifications: scheduled notifications are kept in a list (read-only
// Scheduled, for tests) and logged; cancel and clear remove them. Nothing is ever shown.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class Notification
    {
        public int id;
        public string title;
        public string body;
        public TimeSpan delay;
    }

    public class NotificationBuilder
    {
        readonly Notification n;

        public NotificationBuilder(int id, string title, string body)
        {
            n = new Notification { id = id, title = title, body = body };
        }

        /// <summary>
        /// setSmallIcon, setLargeIcon and setTicker ignore their argument and return the builder
        /// unchanged, while the plugin's builder stores them for the notification it shows.
        /// </summary>
        public NotificationBuilder setSmallIcon(string icon) { return this; }
        public NotificationBuilder setLargeIcon(string icon) { return this; }
        public NotificationBuilder setTicker(string ticker) { return this; }
        public NotificationBuilder setDelay(TimeSpan delay) { n.delay = delay; return this; }

        public Notification build()
        {
            return new Notification { id = n.id, title = n.title, body = n.body, delay = n.delay };
        }
    }

    public static class AndroidNotifications
    {
        static readonly List<Notification> scheduled = new List<Notification>();

        public static IReadOnlyList<Notification> Scheduled { get { return scheduled; } }

        public static void scheduleNotification(Notification notification)
        {
            scheduled.RemoveAll(s => s.id == notification.id);
            scheduled.Add(notification);
            UnityEngine.Debug.Log("[Notifications] scheduled #" + notification.id + " in " + notification.delay + ": " + notification.title + " - " + notification.body);
        }

        public static void cancelNotification(int id)
        {
            if (scheduled.RemoveAll(s => s.id == id) > 0)
                UnityEngine.Debug.Log("[Notifications] cancelled #" + id);
        }

        public static void clearAll()
        {
            scheduled.Clear();
            UnityEngine.Debug.Log("[Notifications] cleared all");
        }
    }
}
