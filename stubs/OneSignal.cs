// Push service stand-in: not the real push service. It keeps the handler that the game registers
// and hands it the messages that the host delivers.
using System.Collections.Generic;

public static class OneSignal
{
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

    private static NotificationReceived handler;

    public static void Init(string appId, string googleProjectNumber, NotificationReceived notificationHandler)
    {
        handler = notificationHandler;
    }

    /// <summary>Delivers a message while the game is running.</summary>
    public static void Deliver(string message)
    {
        handler?.Invoke(message, new Dictionary<string, object>(), true);
    }
}
