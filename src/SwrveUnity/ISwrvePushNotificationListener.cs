/*
 * Receives push notifications as string-keyed dictionaries, both on arrival and when the app is
 * opened from one.
 */
using System.Collections.Generic;

namespace SwrveUnity
{
    public interface ISwrvePushNotificationListener
    {
        void OnNotificationReceived(Dictionary<string, object> notificationJson);

        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }
}
