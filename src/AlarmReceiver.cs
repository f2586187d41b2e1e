using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the local notifications that the game schedules on the device.
/// </summary>
public class AlarmReceiver : MonoBehaviour
{
    public class LocalNotification
    {
        public bool exact;
        public DateTime fireTime;
        public string title;
        public string subtitle;
        public string message;
        public int id;
    }

    public List<LocalNotification> notifications = new List<LocalNotification>();

    /// <summary>
    /// Drops the notifications scheduled before.
    /// </summary>
    public void Init()
    {
        notifications.Clear();
    }

    public void SetNotifications(bool exact, int delaySeconds, string title, string subtitle, string message, int id, int icon)
    {
        LocalNotification notification = new LocalNotification();
        notification.exact = exact;
        notification.fireTime = DateTime.Now.AddSeconds(delaySeconds);
        notification.title = title;
        notification.subtitle = subtitle;
        notification.message = message;
        notification.id = id;
        notifications.Add(notification);

        Debug.Log("Notification " + id + (exact ? " (exact)" : "") + " at " + notification.fireTime.ToString("yyyy-MM-dd HH:mm:ss") + ": " + title + " - " + subtitle + " - " + message);
    }
}
