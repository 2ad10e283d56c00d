// Stand-in for the Plugin.LocalNotification package, which NuGet does not serve here.
// The phone's notification tray is a device; this stand-in shows a request by printing its title
// and text, and keeps the last one shown.
using System;

namespace Plugin.LocalNotification
{
    public class AndroidOptions
    {
        public int Color { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public int BadgeNumber { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string ReturningData { get; set; }
        public DateTime? NotifyTime { get; set; }
        public AndroidOptions Android { get; set; }
    }

    public class NotificationCenter
    {
        public static NotificationCenter Current { get; } = new NotificationCenter();

        public NotificationRequest LastShown { get; private set; }

        public bool Show(NotificationRequest request)
        {
            LastShown = request;
            Console.WriteLine($"[notification] {request.Title}: {request.Description}");
            return true;
        }
    }
}
