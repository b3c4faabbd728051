using System;

namespace CaltaRo.Services
{
    /// <summary>
    /// Titel und Text einer empfangenen Benachrichtigung (oder eines Android-Fehlers).
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
