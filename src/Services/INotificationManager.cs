/*
 * Declares notification handling: initialization, sending with an optional time that defaults to
 * null, receiving, cancelling, an error-text method and two events that only implementing classes
 * can raise.
 */
using System;

namespace CaltaRo.Services
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        event EventHandler ErrorTextAndroid;
        void Initialize();
        public void SendNotification(string title, string message, DateTime? notifyTime = null);

        void ReceiveNotification(string title, string message);

        void CancelNotification();

        void ErrorTextAndroid_(string sFkt, string sMsg);
    }
}
