/*
 * Exercises the login page from start-up. StartApp shows the page, optionally with preset stored
 * properties. The tests fill fields, tap buttons and gestures, and check where the app lands. They
 * cover the sandbox login and the lists it loads, a server rejection, a blank tax ID, the
 * organisation name lookup while typing, PIN entry, changing the service address, and setting a
 * new IMEI with logo taps.
 */
using System.Collections.Generic;
using LANTADEX;
using LANTADEX.Pages;
using Xamarin.Forms;
using Xunit;

public class LoginTests : AppTest
{
    [Fact]
    public void SandboxUserLogsInLoadsTheListsAndIsRemembered()
    {
        var login = StartApp();
        Assert.Equal("000000000", Get<Entry>(login, "TaxID").Text);
        Assert.Equal("SandBox", Get<Label>(login, "OrgName").Text);

        Click(login, "btnLogin");

        WaitFor<StartMenu>();
        // Progress reaches 1.0 once StartMenu appears; the counts below are the rows loaded into
        // each list at login.
        Assert.Equal(1.0, Get<ProgressBar>(login, "myProgress").Progress);
        Assert.Equal("გიორგი", Instance.User.ManagerName);
        Assert.Equal(3, Instance.xBuyPoints.Count);
        Assert.Equal(4, Instance.xGoods106.Count);
        Assert.Equal(3, Instance.xGoods107.Count);
        Assert.Equal(3, Instance.xGoods108.Count);
        Assert.Equal(4, Instance.xPrices.Count);
        Assert.Equal(5, Instance.xForms.Count);
        // A successful login stores both TaxID and IMEI in the app properties.
        Assert.Equal("000000000", Phone.App.Properties["TaxID"]);
        Assert.Equal("304", Phone.App.Properties["IMEI"]);
    }

    [Fact]
    public void UnknownImeiShowsTheServersMessageAndStaysOnLogin()
    {
        // The preset IMEI of 999 shows up in the Imei entry and is used for the login.
        var login = StartApp(new Dictionary<string, object> { ["IMEI"] = "999" });
        Assert.Equal("999", Get<Entry>(login, "Imei").Text);
        Click(login, "btnLogin");

        Assert.Contains("მომხმარებელი ვერ მოიძებნა: 000000000 / 999", WaitForDialog("ვწუხვართ"));
        Assert.Same(login, Phone.CurrentPage);
        Assert.True(Get<StackLayout>(login, "stackLogin").IsVisible);
        // A rejected login stores no TaxID but keeps the IMEI it started with.
        Assert.False(Phone.App.Properties.ContainsKey("TaxID"));
        Assert.Equal("999", Phone.App.Properties["IMEI"]);
    }

    [Fact]
    public void EmptyTaxIdIsRequiredBeforeAnyRequest()
    {
        var login = StartApp();
        // A single space counts as empty: the dialog appears and the wait text stays empty.
        Phone.Run(() => Get<Entry>(login, "TaxID").Text = " ");
        Click(login, "btnLogin");

        Assert.Contains("საიდენტიფიკაციო ნომერის მითითება აუცილებელია", WaitForDialog("LANTADEX"));
        Assert.Equal(string.Empty, Get<Span>(login, "lblWaitContent").Text);
    }

    [Fact]
    public void TypingATaxIdShowsTheOrganisationsName()
    {
        var login = StartApp();
        Phone.Run(() => Get<Entry>(login, "TaxID").Text = "211111111");
        Assert.Equal("შპს ახალი კლიენტი", Get<Label>(login, "OrgName").Text);
        // An unknown tax ID clears the name rather than keeping the previous one.
        Phone.Run(() => Get<Entry>(login, "TaxID").Text = "299999999");
        Assert.Equal(string.Empty, Get<Label>(login, "OrgName").Text);
    }

    [Fact]
    public void UserWithAPinLogsInOnlyWithTheRightPin()
    {
        var login = StartApp();
        Phone.Run(() => Get<Entry>(login, "TaxID").Text = "205123456");
        Click(login, "btnLogin");

        var pin = WaitFor<LANTADEX.Popups.PIN>();
        Phone.Run(() => Get<Entry>(pin, "txtPIN").Text = "9999");
        Click(pin, "btnOK");
        // A wrong PIN keeps the popup open, empties the entry and disables OK.
        Assert.Same(pin, Phone.CurrentPage);
        Assert.Equal(string.Empty, Get<Entry>(pin, "txtPIN").Text);
        Assert.False(Get<Button>(pin, "btnOK").IsEnabled);

        Phone.Run(() => Get<Entry>(pin, "txtPIN").Text = "1234");
        Click(pin, "btnOK");
        WaitFor<StartMenu>();
        Assert.Equal(1, Instance.User.UIL);
    }

    [Fact]
    public void ServerAddressChangedOnTheLoginPageIsStoredAndUsed()
    {
        // An empty dictionary starts the app with no stored properties.
        var login = StartApp(new Dictionary<string, object>());
        // The answer is set before the tap so the prompt raised by the link receives it; the query
        // string is dropped from the stored address, and the link shows it without the scheme and
        // the file name.
        Phone.Answer("http://127.0.0.1:1/other/api.ashx?x=1");
        Phone.Run(() => ((TapGestureRecognizer)Get<Label>(login, "linkServiceUrl").GestureRecognizers[0]).SendTapped(Get<Label>(login, "linkServiceUrl")));
        Phone.WaitFor(() => Instance.ServiceDomain == "http://127.0.0.1:1/other/api.ashx");
        Assert.Equal("http://127.0.0.1:1/other/api.ashx", Phone.App.Properties["UserServiceUrl"]);
        Assert.Equal("127.0.0.1:1/other", Get<Label>(login, "linkServiceUrl").Text);

        // An empty answer resets the address to a default https one and shows ___ on the link.
        Phone.Answer("");
        Phone.Run(() => ((TapGestureRecognizer)Get<Label>(login, "linkServiceUrl").GestureRecognizers[0]).SendTapped(Get<Label>(login, "linkServiceUrl")));
        Phone.WaitFor(() => Get<Label>(login, "linkServiceUrl").Text == "___");
        Assert.StartsWith("https://", Instance.ServiceDomain);

        // Pointing the address back at the test server makes the following login succeed.
        Phone.Answer(Server.Url);
        Phone.Run(() => ((TapGestureRecognizer)Get<Label>(login, "linkServiceUrl").GestureRecognizers[0]).SendTapped(Get<Label>(login, "linkServiceUrl")));
        Phone.WaitFor(() => Instance.ServiceDomain == Server.Url);
        Click(login, "btnLogin");
        WaitFor<StartMenu>();
    }

    [Fact]
    public void SevenTapsOnTheLogoSaveANewImei()
    {
        var login = StartApp();
        var logo = Get<Image>(login, "imgLogo");
        // Two prompts are answered in turn, true and then false, during the seven taps.
        Phone.Answer(true, false);
        Phone.Run(() => { for (int i = 0; i < 7; i++) Get<TapGestureRecognizer>(login, "TapLogo").SendTapped(logo); });

        WaitForDialog("თქვენი IMEI განახლებულია");
        string imei = (string)Phone.App.Properties["IMEI"];
        // The new IMEI is 19 characters long and is also shown in the Imei entry.
        Assert.Equal(19, imei.Length);
        Assert.Equal(imei, Get<Entry>(login, "Imei").Text);
    }
}
