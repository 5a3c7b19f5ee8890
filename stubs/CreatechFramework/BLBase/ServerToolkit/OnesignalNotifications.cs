// Stand-in for OneSignal push notifications: the notification goes to the outbox file (see Outbox.cs).
namespace CreatechFramework.BLBase.ServerToolkit
{
    public class OnesignalNotifications
    {
        /// <summary>
        /// Push id'si olmayan veliye bildirim gönderilemez
        /// </summary>
        public bool NotificationGonder(string mesaj, string pushId, string appId, string apiKey)
        {
            return Outbox.Yaz("PUSH", pushId, mesaj);
        }
    }
}
