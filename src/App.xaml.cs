/*
 * Starts the app on the Login page inside a NavigationPage, so later pages can be pushed onto a
 * stack, and subscribes to Firebase push token refreshes.
 */
using LANTADEX.Pages;
using Xamarin.Forms;

namespace LANTADEX
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new Login());

            // Each refreshed token is only written to debug output; nothing here stores or sends
            // it.
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh
                              += (s, e) =>
                              {

                                  System.Diagnostics.Debug.WriteLine("Token: " + e.Token);

                              };


        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps

        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
