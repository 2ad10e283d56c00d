// Stand-in for the Plugin.FirebasePushNotification package, which NuGet does not serve here.
// The push service belongs to the phone and the cloud; when the host registers the app, this
// stand-in hands it a new token through OnTokenRefresh, as the service would.
using System;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public class FirebasePushNotification
    {
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public string Token { get; private set; }

        /// <summary>Called by the host when the app starts: issues a token to the app.</summary>
        public void RegisterForPushNotifications()
        {
            Token = Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
        }
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotification Current { get; } = new FirebasePushNotification();
    }
}
