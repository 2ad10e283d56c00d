/*
 * Exercises the list pages reached from the start menu: saved documents, waybills, the price list
 * and the goods search. Each test logs in and opens a page from the menu. It then changes search
 * bars and pickers and checks the rows and the footer count and total. Tapping rows, or choosing
 * items from a row's context menu, leads on to buy point pickers, document editors, document views
 * and goods details. Changes made there are checked against the test server's data.
 */
using System.Collections.Generic;
using System.Linq;
using LANTADEX;
using LANTADEX.Classes;
using LANTADEX.Pages;
using Xamarin.Forms;
using Xunit;

public class ListTests : AppTest
{
    [Fact]
    public void DocListFiltersSavedDocumentsAndOpensThemForViewOrEdit()
    {
        var menu = LogIn();
        // The sale of 2 units at 1.40 becomes document 000002, worth 2.80; with the 20 payment
        // saved next as 000003, the list total is 22.80.
        SaveSale(menu, "ნიკორა", "4860001000012", "2");
        var doc = Open(menu, "btnPay");
        PickBuyPoint(doc, "გუდვილი");
        Phone.Run(() => Get<Entry>(doc, "Amount").Text = "20");
        Click(doc, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == menu);

        Click(menu, "btnTurn");
        var list = WaitFor<DocList>();
        Assert.Equal(new[] { "რეალიზაცია: 000002", "გადახდა: 000003" }, Rows<MyDocList.Item>(list, "ListViewD").Select(d => d.DocString));
        Assert.Equal("22.80", Get<Span>(list, "footerTotal").Text);
        // The search text matches the buy point name, leaving only the payment of 20.00.
        Phone.Run(() => Get<SearchBar>(list, "Search").Text = "გუდვილი");
        Assert.Equal("1", Get<Span>(list, "footerCount").Text);
        Assert.Equal("20.00", Get<Span>(list, "footerTotal").Text);
        Phone.Run(() => Get<SearchBar>(list, "Search").Text = "");
        // Type index 1 keeps only the sale; period index 5 then leaves no rows at all.
        Phone.Run(() => Get<Picker>(list, "DocTypes").SelectedIndex = 1);
        Assert.Equal(new[] { "000002" }, Rows<MyDocList.Item>(list, "ListViewD").Select(d => d.DocN));
        Phone.Run(() => Get<Picker>(list, "Periods").SelectedIndex = 5);
        Assert.Empty(Rows<MyDocList.Item>(list, "ListViewD"));
        // Both pickers are reset in one call before the buy point row is tapped.
        Phone.Run(() => { Get<Picker>(list, "Periods").SelectedIndex = 2; Get<Picker>(list, "DocTypes").SelectedIndex = 0; });
        // The first ListViewB row opens the BuyPoints picker; choosing a point returns to the list
        // filtered to that point, which leaves only the payment.
        Tap(Get<ListView>(list, "ListViewB"), Rows<object>(list, "ListViewB")[0]);
        var points = WaitFor<BuyPoints>();
        Phone.Run(() => Get<SearchBar>(points, "Search").Text = "გუდვილი");
        Tap(Get<ListView>(points, "ListViewB"), Rows<object>(points, "ListViewB").Single());
        Phone.WaitFor(() => Phone.CurrentPage == list && Rows<MyDocList.Item>(list, "ListViewD").Count == 1);
        Assert.Equal("გადახდა: 000003", Rows<MyDocList.Item>(list, "ListViewD")[0].DocString);

        // A fresh empty buy point, followed by a disappear and appear cycle, makes the page reload
        // without the point filter, so the sale can be found again.
        Phone.Run(() => Instance.SelectedBuyPoint = new MyBuyPoints.Item());
        Phone.Run(() => { list.SendDisappearing(); list.SendAppearing(); });
        var sale = Rows<MyDocList.Item>(list, "ListViewD").Single(d => d.DocN == "000002");
        Tap(Get<ListView>(list, "ListViewD"), sale);
        var edit = WaitFor<Document>();
        Assert.Equal("2.80", Get<Span>(edit, "footerTotal").Text);
        // The quantity changes from 2 to 5 at the same 1.40 price.
        Finish(PickGoods(edit, ("4860001000012", "5", null)), edit);
        Assert.Equal("5 ცალი x 1.40 ₾", Rows<MyGoods.Item>(edit, "ListViewG").Single().QuantityRPriceString);
        Click(edit, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == list);
        // The server copy of 000002 carries the new quantity, and the server holds three documents
        // after the edit.
        var saved = Server.Data["Documents"].Single(d => (string)d["DocN"] == "000002");
        Assert.Equal(5m, (decimal)saved["Lines"][0]["Quantity"]);
        Assert.Equal(3, Server.Data["Documents"].Count());

        Phone.Run(() => { Instance.SelectedBuyPoint = new MyBuyPoints.Item(); list.SendDisappearing(); list.SendAppearing(); });
        Tap(Get<ListView>(list, "ListViewD"), Rows<MyDocList.Item>(list, "ListViewD").Single(d => d.DocN == "000003"));
        // A payment opens in DocView read only: its toolbar is empty.
        var view = WaitFor<DocView>();
        Assert.Equal("000003", Get<Entry>(view, "DocN").Text);
        Assert.Equal("20.00", Get<Entry>(view, "DocAmount").Text);
        Assert.Empty(Phone.Run(() => view.ToolbarItems.ToList()));

        // An uncommitted order (the saved sale, made an order at the office) opens for editing as an order.
        Phone.Run(() => view.Navigation.PopAsync());
        Phone.WaitFor(() => Phone.CurrentPage == list);
        // The server record is turned into type 2 and the type picker is set to index 2 in the
        // same call; WaitFor then waits until the list shows that single row before it is tapped.
        Phone.Run(() => { Server.Data["Documents"].Single(d => (string)d["DocN"] == "000002")["DocTypeID"] = 2; Get<Picker>(list, "DocTypes").SelectedIndex = 2; });
        Tap(Get<ListView>(list, "ListViewD"), Phone.WaitFor(() => Rows<MyDocList.Item>(list, "ListViewD").SingleOrDefault()));
        var order = WaitFor<Document>();
        Assert.Equal("შეკვეთა", order.Title);
        Assert.True(Get<DatePicker>(order, "Delivery").IsVisible);
    }

    [Fact]
    public void WayBillsByPeriodSearchCloseAndOpenTheirBuyPointAndDocument()
    {
        var menu = LogIn();
        WhileServerWaits(() => Click(menu, "btnWBs"));
        var bills = WaitFor<WayBills>();
        var periods = Get<Picker>(bills, "Periods");
        // Each wider period index adds one waybill, from one row at index 0 to four at index 3;
        // the counts are waited for rather than asserted, because the rows arrive after the picker
        // changes.
        foreach (var (p, count) in new[] { (0, 1), (1, 2), (2, 3), (3, 4) })
        {
            Phone.Run(() => periods.SelectedIndex = p);
            Phone.WaitFor(() => Get<ListView>(bills, "ListViewD").ItemsSource is System.Collections.IList l && l.Count == count);
        }
        // 525.75 is the total of all four bills; the search narrows it to the two matching bills,
        // which total 420.50.
        Assert.Equal("525.75", Get<Span>(bills, "footerTotal").Text);
        Phone.Run(() => Get<SearchBar>(bills, "Search").Text = "ნიკორა");
        Assert.Equal("2", Get<Span>(bills, "footerCount").Text);
        Assert.Equal("420.50", Get<Span>(bills, "footerTotal").Text);

        var old = Rows<MyWayBills.Item>(bills, "ListViewD").Single(w => w.ID == 4);
        // The prompt that closing raises is confirmed, and the closed bill, ID 4 and the fourth
        // server record, drops out of the list.
        Phone.Answer(true);
        WhileServerWaits(() => Menu(Get<ListView>(bills, "ListViewD"), old, "დახურვა"));
        Phone.WaitFor(() => Rows<MyWayBills.Item>(bills, "ListViewD").Count == 1);
        Assert.True((bool)Server.Data["WayBills"][3]["Closed"]);

        var today = Rows<MyWayBills.Item>(bills, "ListViewD").Single();
        Menu(Get<ListView>(bills, "ListViewD"), today, "სავაჭრო წერტილი");
        var card = WaitFor<BuyPointView>();
        WaitForRows(card, "ListViewInfo");
        Assert.Contains(Rows<KeyValuePair<string, string>>(card, "ListViewInfo"), p => p.Value == "მარკეტი ნიკორა");
        Click(card, "btnClose");
        Phone.WaitFor(() => Phone.CurrentPage == bills);

        Menu(Get<ListView>(bills, "ListViewD"), today, "დოკუმენტის ნახვა");
        var view = WaitFor<DocView>();
        Assert.Equal("საწყობიდან მიღება", view.Title);
        Assert.Equal(new[] { "ლიმონათი ზედაზენი 0.5", "ბორჯომი 0.5" }, Rows<MyGoods.Item>(view, "ListViewG").Select(g => g.GoodsName));
        Assert.Equal(new[] { 0m, 0m }, Rows<MyGoods.Item>(view, "ListViewG").Select(g => g.Price));

        // The answer is given before the toolbar item is used so its confirmation is accepted; the
        // document is then marked committed on the server and the page returns to the bill list.
        Phone.Answer(true);
        Toolbar(view, "დამოწმება");
        Phone.WaitFor(() => Phone.CurrentPage == bills);
        Assert.True((bool)Server.Data["Documents"][0]["Commited"]);
    }

    [Fact]
    public void PriceListByBuyPointGroupAndSearch()
    {
        var menu = LogIn();
        WhileServerWaits(() => Click(menu, "btnPrices"));
        var prices = WaitFor<PriceList>();
        // Rows arrive after the page opens, so they are waited for before being counted.
        WaitForRows(prices, "ListViewG");
        Assert.Equal(4, Rows<MyPriceList.Item>(prices, "ListViewG").Count);
        Tap(Get<ListView>(prices, "ListViewB"), Rows<object>(prices, "ListViewB")[0]);
        var points = WaitFor<BuyPoints>();
        Phone.Run(() => Get<SearchBar>(points, "Search").Text = "გუდვილი");
        Tap(Get<ListView>(points, "ListViewB"), Rows<object>(points, "ListViewB").Single());
        // Once a buy point is picked the prices become that point's; the condition is polled until
        // the reloaded rows carry all four expected prices in order.
        Phone.WaitFor(() => Phone.CurrentPage == prices && Get<ListView>(prices, "ListViewG").ItemsSource is IEnumerable<MyPriceList.Item> rows
            && rows.Select(p => p.Price).SequenceEqual(new[] { 1.45m, 2.00m, 5.50m, 1.00m }));
        Assert.Equal("4860001000012   ფოტო", Rows<MyPriceList.Item>(prices, "ListViewG")[0].BarCodeString);
        Phone.Run(() => Get<SearchBar>(prices, "Search").Text = "შოთი");
        Assert.Equal("1", Get<Span>(prices, "footerCount").Text);
        // Clearing the search and choosing a group leaves its two goods; the search and the group
        // then filter together down to one.
        Phone.Run(() => { Get<SearchBar>(prices, "Search").Text = ""; Get<Picker>(prices, "GoodsGroup").SelectedItem = "ცომეული"; });
        Assert.Equal(new[] { "ხაჭაპური იმერული", "პური შოთი" }, Rows<MyPriceList.Item>(prices, "ListViewG").Select(p => p.GoodsName));
        Phone.Run(() => Get<SearchBar>(prices, "Search").Text = "შოთი");
        Assert.Equal(new[] { "პური შოთი" }, Rows<MyPriceList.Item>(prices, "ListViewG").Select(p => p.GoodsName));
        // Setting group index 0 and then choosing the group again gives the same two rows as the
        // first selection.
        Phone.Run(() => { Get<SearchBar>(prices, "Search").Text = ""; Get<Picker>(prices, "GoodsGroup").SelectedIndex = 0; Get<Picker>(prices, "GoodsGroup").SelectedItem = "ცომეული"; });
        Assert.Equal(new[] { "ხაჭაპური იმერული", "პური შოთი" }, Rows<MyPriceList.Item>(prices, "ListViewG").Select(p => p.GoodsName));

        // The first row in the group opens GoodsView for barcode 4860001000036.
        Tap(Get<ListView>(prices, "ListViewG"), Rows<MyPriceList.Item>(prices, "ListViewG")[0]);
        var goods = WaitFor<GoodsView>();
        Assert.Equal("4860001000036", Get<Entry>(goods, "BarCode").Text);
    }

    [Fact]
    public void GoodsSearchTypedOrScannedOpensTheGoodsDetails()
    {
        var menu = LogIn();
        Click(menu, "btnGoodsList");
        var search = WaitFor<GoodsList>();
        var bar = Get<SearchBar>(search, "BarCode");
        // Two letters start no search, so ItemsSource stays null; a barcode prefix returns seven
        // goods and a full name returns one.
        Phone.Run(() => { bar.Text = "ბო"; bar.OnSearchButtonPressed(); });
        Assert.Null(Get<ListView>(search, "ListGoods").ItemsSource);
        Phone.Run(() => { bar.Text = "48600010"; bar.OnSearchButtonPressed(); });
        Assert.Equal(7, Rows<MyGoodsList.Item>(search, "ListGoods").Count);
        Phone.Run(() => { bar.Text = "ბორჯომი"; bar.OnSearchButtonPressed(); });
        Assert.Single(Rows<MyGoodsList.Item>(search, "ListGoods"));
        // A typed search with a single hit stays on the search page.
        Assert.Same(search, Phone.CurrentPage);

        Toolbar(search, "კამერა");
        // Two frames read before the first result reaches the page: one search, and the scanner stays off.
        Phone.Run(() => { for (int i = 0; i < 2; i++) Scan(Get<ZXing.Net.Mobile.Forms.ZXingScannerView>(search, "myScaner"), "4860001000012"); });
        var view = WaitFor<GoodsView>();
        // Only one GoodsView is on the modal stack, so the second frame did not open another.
        Assert.Single(Phone.Run(() => search.Navigation.ModalStack.OfType<GoodsView>().ToList()));
        Assert.Equal("4860001000012", Get<SearchBar>(search, "BarCode").Text);
        Assert.False(Get<ZXing.Net.Mobile.Forms.ZXingScannerView>(search, "myScaner").IsScanning);

        Assert.Equal("ლიმონათი ზედაზენი 0.5", Get<Entry>(view, "GoodsName").Text);
        Assert.Equal("ზედაზენი", Get<Entry>(view, "BrandName").Text);
        Assert.Equal("ლიმონათი ბუნებრივ წყალზე", Get<Editor>(view, "Note").Text);
        // Each stock row is formatted as name:quantity with no decimals.
        Assert.Equal(new[] { "მთავარი საწყობი:120", "მანქანა 1:12" }, Rows<MyGoodsView>(view, "ListViewS").Select(s => $"{s.StockName}:{s.Quantity:0}"));
        Assert.True(Get<Frame>(view, "frmPhoto").IsVisible);
    }
}
