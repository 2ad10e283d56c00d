/*
 * Covers the personal pages opened from the start menu: My Page with its info, balance and target
 * tabs, the contacts search with calling, web site and money transfer, and the chat. The tests log
 * in and act on these pages. They then check rows, footers, recorded phone actions and the test
 * server's stored data. Info looks up one value by key in an info list.
 */
using System.Collections.Generic;
using System.Linq;
using LANTADEX;
using LANTADEX.Classes;
using LANTADEX.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

public class PersonalTests : AppTest
{
    /// <summary>
    /// Single throws when the key is missing or appears twice, so the test fails at that lookup.
    /// </summary>
    static string Info(List<KeyValuePair<string, string>> rows, string key) => rows.Single(p => p.Key == key).Value;

    [Fact]
    public void MyPageShowsInfoBalanceAndTargetsAndReopensTheLastTab()
    {
        var menu = LogIn();
        // The 10-unit sale made here matches the 14.00 shown later on the target tab, at the 1.40
        // price.
        SaveSale(menu, "ნიკორა", "4860001000012", "10");

        Click(menu, "btnMyPage");
        // My Page is a tabbed page, so it is found as the parent of the page now shown.
        var page = Phone.WaitFor(() => Phone.CurrentPage.Parent as MyPage);
        var info = Rows<KeyValuePair<string, string>>(page, "ListViewInfo");
        Assert.Equal("AA-001-AA", Info(info, "ავტომობილის N"));
        Assert.Equal("დავითი", Info(info, "მძღოლი"));
        // Copying the first info row puts its key and value, IMEI: 304, on the clipboard.
        Menu(Get<ListView>(page, "ListViewInfo"), info[0], "კოპირება");
        Assert.Equal("IMEI: 304", Clipboard.Text);

        Phone.Run(() => page.CurrentPage = Get<ContentPage>(page, "TabMySaldo"));
        Assert.Equal("245.30 ₾", Get<Span>(page, "AmountSaldo").Text);
        Assert.Equal("2", Get<Span>(page, "footerCount").Text);
        Assert.Equal("30.00", Get<Span>(page, "footerTotal").Text);
        // Searching a name narrows the balance to 12.00; the goods group filter and the search
        // then combine to give the same total.
        Phone.Run(() => Get<SearchBar>(page, "Search").Text = "ბორჯომი");
        Assert.Equal("12.00", Get<Span>(page, "footerTotal").Text);
        Phone.Run(() => { Get<SearchBar>(page, "Search").Text = ""; Get<Picker>(page, "GoodsGroup").SelectedItem = "სასმელები"; });
        Assert.Equal("2", Get<Span>(page, "footerCount").Text);
        Phone.Run(() => Get<SearchBar>(page, "Search").Text = "ბორჯომი");
        Assert.Equal("12.00", Get<Span>(page, "footerTotal").Text);
        // Setting group index 0 and then choosing the same group again gives the same two rows.
        Phone.Run(() => { Get<SearchBar>(page, "Search").Text = ""; Get<Picker>(page, "GoodsGroup").SelectedIndex = 0; Get<Picker>(page, "GoodsGroup").SelectedItem = "სასმელები"; });
        Assert.Equal("2", Get<Span>(page, "footerCount").Text);

        Phone.Run(() => page.CurrentPage = Get<ContentPage>(page, "TabTargets"));
        var targets = Rows<MyTargets.Item>(page, "ListViewTargets");
        Assert.Equal("სასმელი", targets[0].Category);
        Assert.Equal("14.00", targets[0].MAstring);
        Assert.Equal("14 %", targets[0].PRstring);
        Assert.Equal("0.00", targets[1].MAstring);
        // Opening the targets tab stores its title under MyPageTab, and the next My Page opens on
        // that tab.
        Assert.Equal("გეგმები", Phone.App.Properties["MyPageTab"]);

        Phone.Run(() => page.Navigation.PopAsync());
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        Click(menu, "btnMyPage");
        // A new MyPage instance is awaited, not the one just popped.
        var again = Phone.WaitFor(() => Phone.CurrentPage.Parent is MyPage p && p != page ? p : null);
        Assert.Equal("გეგმები", Phone.Run(() => again.CurrentPage.Title));
        Assert.Equal(2, Rows<MyTargets.Item>(again, "ListViewTargets").Count);

        // A second login with another tax ID shows a warehouse row in the info list.
        menu = LogIn("404928673");
        Click(menu, "btnMyPage");
        page = Phone.WaitFor(() => Phone.CurrentPage.Parent as MyPage);
        Assert.Equal("მთავარი საწყობი", Info(Rows<KeyValuePair<string, string>>(page, "ListViewInfo"), "საწყობი"));
    }

    [Fact]
    public void ContactsSearchCallWebSiteAndTransfer()
    {
        var menu = LogIn("404928673");
        Click(menu, "btnContact");
        var contacts = WaitFor<Contacts>();
        var search = Get<SearchBar>(contacts, "Search");
        // Under three characters no search runs: the hint label shows and the result frame stays
        // hidden; three spaces are refused with the minimum-length dialog, so blanks do not count.
        Phone.Run(() => { search.Text = "ab"; search.OnSearchButtonPressed(); });
        Assert.True(Get<Label>(contacts, "lblAction").IsVisible);
        Assert.False(Get<Frame>(contacts, "frmResult").IsVisible);
        Phone.Run(() => { search.Text = "   "; search.OnSearchButtonPressed(); });
        WaitForDialog("მიუთითეთ მინიმუმ 3 სიმბოლო");

        Phone.Run(() => { search.Text = "599"; search.OnSearchButtonPressed(); });
        Assert.Equal("1", Get<Span>(contacts, "footerCount").Text);
        Phone.Run(() => { search.Text = "ნიკორა"; search.OnSearchButtonPressed(); });
        var nikora = Rows<Contacts.Contact>(contacts, "ListView").Single();
        Assert.Equal("2 კონტაქტი", nikora.ContactsStr);

        // Builds a cell from the list's item template, binds it to the contact and clicks its only
        // button, as pressing call on that row would.
        void CallPerson() => Phone.Run(() =>
        {
            var cell = (ViewCell)Get<ListView>(contacts, "ListView").ItemTemplate.CreateContent();
            cell.BindingContext = nikora;
            Descendants(cell.View).OfType<Button>().Single().SendClicked();
        });
        PhoneActions.Actions.Clear();
        // The answer picks the person when the call asks which contact to ring, which leads to one
        // dial action.
        Phone.Answer("ნანა");
        CallPerson();
        Phone.WaitFor(() => PhoneActions.Actions.Count == 1);
        Menu(Get<ListView>(contacts, "ListView"), nikora, "ვებ-გვერდი");
        Assert.Equal(new[] { "dial 599222222", "browse http://127.0.0.1/nikora" }, PhoneActions.Actions);

        Tap(Get<ListView>(contacts, "ListView"), nikora);
        Toolbar(contacts, "ჩარიცხვა");
        var trans = WaitFor<FinTrans>();
        Assert.Equal("შპს ნიკორა", Get<Label>(trans, "CreditName").Text);
        Toolbar(trans, "შენახვა");
        WaitForDialog("მიუთითე ჩარიცხული თანხის ოდენობა");
        // Non-numeric text is refused with the same dialog as an empty amount, and nothing reaches
        // the server.
        Phone.Run(() => Get<Entry>(trans, "Amount").Text = "ას");
        Toolbar(trans, "შენახვა");
        Phone.WaitFor(() => Phone.Dialogs.Count(d => d.Contains("მიუთითე ჩარიცხული თანხის ოდენობა")) == 2);
        Assert.Empty(Server.Data["FinTrans"]);
        Phone.Run(() => { Get<Entry>(trans, "Amount").Text = "150"; Get<Entry>(trans, "iNote").Text = "ავანსი"; });
        WhileServerWaits(() => Toolbar(trans, "შენახვა"));
        Phone.WaitFor(() => Phone.CurrentPage == contacts);
        var saved = Server.Data["FinTrans"].Single();
        // The saved transfer debits 1210-1 and credits 204566789, with the typed amount and note.
        Assert.Equal(new[] { "1210-1", "204566789", "150", "ავანსი" }, new[] { "Debit", "Credit", "Amount", "Note" }.Select(f => (string)saved[f]));

        Phone.Run(() => { search.Text = "ბერიძე"; search.OnSearchButtonPressed(); });
        Tap(Get<ListView>(contacts, "ListView"), Rows<Contacts.Contact>(contacts, "ListView").Single());
        // For this contact the transfer item is not offered, so the toolbar is empty.
        Assert.Empty(Phone.Run(() => contacts.ToolbarItems.ToList()));

        // With the server shut down, the call fails and shows the connection dialog.
        Server.Dispose();
        CallPerson();
        WaitForDialog("ვერ მოხერხდა სერვერთან დაკავშირება");
    }

    [Fact]
    public void ChatShowsTheMessagesWithTheTappedMember()
    {
        var menu = LogIn();
        WhileServerWaits(() => Click(menu, "btnChat"));
        var members = WaitFor<ChatMembers>();
        WaitForRows(members, "ListViewMembers");
        Assert.Equal(new[] { "ოფისი", "საწყობი" }, Rows<MyChatMembers.Item>(members, "ListViewMembers").Select(m => m.ChatName));

        // Tapping the first member opens that member's messages.
        WhileServerWaits(() => Tap(Get<ListView>(members, "ListViewMembers"), Rows<MyChatMembers.Item>(members, "ListViewMembers")[0]));
        var chat = WaitFor<ChatMessages>();
        WaitForRows(chat, "ListViewMessages");
        // Each message once, though the member's Members text and its chat ID both name it.
        var messages = Rows<MyChatMessages.Item>(chat, "ListViewMessages");
        Assert.Equal(new[] { "დილა მშვიდობისა, გეგმა გაიზარდა", "გასაგებია" }, messages.Select(m => m.MessageT));
        // ItIsMy marks only the second message as the user's own.
        Assert.Equal(new[] { false, true }, messages.Select(m => m.ItIsMy));
    }
}
