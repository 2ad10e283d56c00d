/*
 * UI tests of the start menu after login. They check which buttons each user type sees and the
 * form buttons built from the server's list. They also cover the refresh and sign-out paths and
 * how each affects the cached static lists. Phone actions from the info sheet and the About page
 * are recorded in PhoneActions, and the push token is checked in the trace log at start.
 */
using System.Diagnostics;
using System.Linq;
using LANTADEX;
using LANTADEX.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

public class StartMenuTests : AppTest
{
    [Fact]
    public void ButtonsFollowTheUserTypeAndTheServersForms()
    {
        var menu = LogIn();
        // The default user sees pay and sale buttons but no contacts. The second login below
        // switches all of these.
        Assert.False(Get<Button>(menu, "btnContact").IsVisible);
        Assert.True(Get<Button>(menu, "btnPay").IsVisible);
        var sale = Get<Button>(menu, "btnSale");
        Assert.Equal("გაყიდვა", sale.Text);
        Assert.Equal(Color.FromHex("#FF9800"), sale.BackgroundColor);
        Assert.False(Get<Button>(menu, "btnWBs").IsVisible);
        Assert.Equal(new[] { "ინსტრუქცია", "საიტი", "ანგარიში" },
            Phone.Run(() => Get<StackLayout>(menu, "stackForms").Children.Cast<Button>().Select(b => b.Text).ToArray()));

        menu = LogIn("404928673");
        Assert.False(Get<Button>(menu, "btnPay").IsVisible);
        Assert.False(Get<Button>(menu, "btnOrder").IsVisible);
        Assert.False(Get<Button>(menu, "btnReturn").IsVisible);
        Assert.True(Get<Button>(menu, "btnContact").IsVisible);
        Assert.Equal("კონტაქტები", Get<Button>(menu, "btnContact").Text);
    }

    [Fact]
    public void UserFormsShowTheirLinkOrTheServersHtml()
    {
        var menu = LogIn();
        // The form buttons are built at runtime, so they are read by index on the UI thread.
        Button Form(int i) => Phone.Run(() => (Button)Get<StackLayout>(menu, "stackForms").Children[i]);

        Phone.Run(() => Form(0).SendClicked());
        var form = WaitFor<CustomForm>();
        // A form the server returns as HTML is shown from that HTML.
        Assert.Equal("<h1>ინსტრუქცია</h1><p>გაყიდვის წესები</p>", Phone.Run(() => ((HtmlWebViewSource)Get<WebView>(form, "wv").Source).Html));
        Phone.Run(() => form.Navigation.PopAsync());

        Phone.Run(() => Form(1).SendClicked());
        // It waits for a new form page, because the popped one could still be current.
        form = Phone.WaitFor(() => Phone.CurrentPage is CustomForm f && f != form ? f : null);
        // A form with a link opens that address instead.
        Assert.Equal("http://127.0.0.1/help", Phone.Run(() => ((UrlWebViewSource)Get<WebView>(form, "wv").Source).Url));
        Phone.Run(() => form.Navigation.PopAsync());

        Phone.Run(() => Form(2).SendClicked());
        // A form the server cannot find raises a dialog whose message joins a fixed text and the
        // server's error with a blank line between them.
        Assert.Contains("ვერ ხერხდება გვერდის ჩატვირთვა." + System.Environment.NewLine + System.Environment.NewLine + "ფორმა ვერ მოიძებნა", WaitForDialog("ვწუხვართ"));
    }

    [Fact]
    public void RefreshLogsInAgainAndSaysSoOnce()
    {
        var menu = LogIn();
        // The buy points are cleared first, so a count of 3 afterwards proves that the refresh
        // loaded them again.
        Phone.Run(() => Instance.xBuyPoints = null);
        Click(menu, "btnRefresh");

        var again = Phone.WaitFor(() => Phone.CurrentPage is StartMenu m && m != menu ? m : null);
        WaitForDialog("მონაცემები განახლდა წარმატებით");
        Assert.Equal(3, Instance.xBuyPoints.Count);
        // The refresh pushes a new start menu and leaves AutoLogin off.
        Assert.False(Instance.AutoLogin);
        // The page is shown again to prove that the success message appears only once, not on
        // every appearing.
        Phone.Run(() => { again.SendDisappearing(); again.SendAppearing(); });
        Assert.Single(Phone.Dialogs, d => d.Contains("მონაცემები განახლდა"));
    }

    [Fact]
    public void SignOutClearsTheCachedListsAndOpensLogin()
    {
        var menu = LogIn();
        Click(menu, "btnSignOut");

        WaitFor<Login>();
        // Signing out sets every cached list and the selected buy point to null before the login
        // page opens.
        Assert.Null(Instance.xBuyPoints);
        Assert.Null(Instance.xGoods106);
        Assert.Null(Instance.xForms);
        Assert.Null(Instance.xPrices);
        Assert.Null(Instance.SelectedBuyPoint);
    }

    [Fact]
    public void InfoSheetCallsBrowsesAndOpensFacebook()
    {
        var menu = LogIn();
        var info = Phone.Run(() => (ImageButton)Get<StackLayout>(menu, "searchBtn").Children[0]);
        // The actions are cleared so that the counts below include only the sheet's actions.
        PhoneActions.Actions.Clear();

        // Each queued answer picks one option of the info sheet, and the wait for each new count
        // keeps the three actions in order.
        Phone.Answer("დავრეკოთ ცხელ ხაზზე");
        Phone.Run(() => info.SendClicked());
        Phone.WaitFor(() => PhoneActions.Actions.Count == 1);
        Phone.Answer("გავხსნათ ოფიციალური ვებ-გვერდი");
        Phone.Run(() => info.SendClicked());
        Phone.WaitFor(() => PhoneActions.Actions.Count == 2);
        Phone.Answer("გადავიდეთ Facebook გვერდზე");
        Phone.Run(() => info.SendClicked());
        Phone.WaitFor(() => PhoneActions.Actions.Count == 3);

        Assert.Equal(new[] { "dial 0325550199", "browse http://www.erp-vendor.example/", "launch fb://page/000000000000000" }, PhoneActions.Actions);
    }

    [Fact]
    public void AboutShowsTheVersionCallsTheHotLineAndTestsNotifications()
    {
        var menu = LogIn();
        Click(menu, "btnAbout");
        var about = WaitFor<About>();
        Assert.Equal(Instance.AppVersion, Get<Label>(about, "AppVersion").Text);
        PhoneActions.Actions.Clear();

        // The first call is declined at the confirm dialog. The single recorded dial then proves
        // that only the confirmed call went out.
        Phone.Answer(false);
        Phone.Run(() => Get<ImageButton>(about, "btnCall").SendClicked());
        WaitForDialog("ნამდვილად გინდა დარეკვა?");
        Phone.Answer(true);
        Phone.Run(() => Get<ImageButton>(about, "btnCall").SendClicked());
        Phone.WaitFor(() => PhoneActions.Actions.Count > 0);
        Assert.Equal(new[] { "dial 0300000000" }, PhoneActions.Actions);

        // Only the first user sees the push test button, and it shows a local notification.
        Assert.True(Get<Button>(about, "btnPushNot").IsVisible);
        Click(about, "btnPushNot");
        Assert.Equal("ნიკა გწერთ", Plugin.LocalNotification.NotificationCenter.Current.LastShown.Title);
        Click(about, "btnClose");
        Phone.WaitFor(() => Phone.CurrentPage == menu);

        menu = LogIn("404928673");
        Click(menu, "btnAbout");
        Assert.False(Get<Button>(WaitFor<About>(), "btnPushNot").IsVisible);
    }

    [Fact]
    public void AppReceivesThePushToken()
    {
        var log = new System.IO.StringWriter();
        // The listener captures Trace output while the app starts. It is flushed before reading
        // and removed in finally, so later tests do not write into it.
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            StartApp();
            listener.Flush();
            Assert.Contains("Token: " + Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token, log.ToString());
        }
        finally { Trace.Listeners.Remove(listener); }
    }
}
