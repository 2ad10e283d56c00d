/*
 * An about page that fills version, build and publish labels from the shared Instance object,
 * loads a fixed web view and hides its navigation bar. Handlers close it by popping the modal
 * stack, dial a fixed number after a confirmation prompt, and schedule a local notification from a
 * button that stays visible only for one exact TaxID.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();
            // Any TaxID other than this exact string hides the notification button.
            if (!Instance.TaxID.Equals("000000000"))
            {
                btnPushNot.IsVisible = false;
            }
            MyWebView.Source = "https://company.example/fb.html";
            
            NavigationPage.SetHasNavigationBar(this, false);

            AppVersion.Text = Instance.AppVersion;
            AppBuild.Text = Instance.AppBuild;
            AppPublished.Text = Instance.AppPublished();

            // The task from OpenAsync isn't awaited, so a failure to open goes unobserved here.
            TapRec.Tapped += (s, e) => Browser.OpenAsync("http://www.company.example");
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void btnCall_Clicked(object sender, EventArgs e)
        {
            bool answer = await Instance.Ask($"თქვენ რეკავთ LANTADEX-ის ცხელ ხაზზე.{Environment.NewLine}{Environment.NewLine}ნამდვილად გინდა დარეკვა?");
            // The number is dialed only when the user confirms.
            if (answer) Instance.CallTo("0300000000");
        }

        private void btnPushNot_Clicked(object sender, EventArgs e)
        {
            // Errors go to an alert rather than propagating.
            try
            {
                // NotificationId is the current second, 0–59; a request at 12:00:07 gets id 7, so
                // two taps in one second share an id.
                var notification = new Plugin.LocalNotification.NotificationRequest
                {
                    NotificationId = DateTime.Now.Second,
                    BadgeNumber = 1,
                    Description = "ლუკაააა, აბა როგორ ხარ?",
                    Title = "ნიკა გწერთ",
                    ReturningData = "Notification Data",
                    NotifyTime = DateTime.Now.AddSeconds(5),
                    Android = new Plugin.LocalNotification.AndroidOptions() { Color = 128 }
                };
                Plugin.LocalNotification.NotificationCenter.Current.Show(notification);
            }
            catch(Exception ex) { DisplayAlert("info", ex.Message, "ok"); }
        }
    }
}
