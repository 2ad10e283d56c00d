// Stand-in for the phone's platform build of Xamarin.Essentials (the NuGet package's netstandard
// assembly only declares the API). Same assembly name and version, with only the members the app
// calls: the network state is this machine's, the clipboard keeps its text, and what the phone
// would open (dialer, browser, other apps, vibration) is logged to Actions and the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    /// <summary>What the phone was asked to do, e.g. "dial 0300000000".</summary>
    public static class PhoneActions
    {
        public static List<string> Actions { get; } = new List<string>();

        internal static void Log(string action)
        {
            lock (Actions) Actions.Add(action);
            Console.WriteLine("[phone] " + action);
        }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback).ToList();
                if (up.Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)) return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            PhoneActions.Log("dial " + number);
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            PhoneActions.Log("browse " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            PhoneActions.Log("launch " + uri);
            return Task.FromResult(true);
        }
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            PhoneActions.Log("vibrate " + duration + " ms");
        }
    }
}
