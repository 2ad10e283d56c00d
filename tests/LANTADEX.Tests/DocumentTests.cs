using System;
using System.Linq;
using LANTADEX;
using LANTADEX.Classes;
using LANTADEX.Pages;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

public class DocumentTests : AppTest
{
    /// <summary>The n-th document saved by the test (the seed data holds one of type 114).</summary>
    JObject SavedDocument(int n = 0) => (JObject)Server.Data["Documents"].Where(d => (int)d["DocTypeID"] != 114).ElementAt(n);

    [Fact]
    public void AgentsSaleIsStoredWithItsNumberAndMarksTheBuyPointVisited()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnSale");
        Click(doc, "btnSave");
        // Saving before any buy point or goods is picked must stop at a dialog rather than reach
        // the server.
        WaitForDialog("საქონელი არ არის შერჩეული");

        PickBuyPoint(doc, "ნიკორა");
        // The first line overrides the price with 1.6 and the second keeps the server's price,
        // which the stored lines show as 1.90.
        var goods = PickGoods(doc, ("4860001000012", "3", "1.6"), ("4860001000029", "2", null));
        Assert.Equal("2", Get<Span>(goods, "footerCount").Text);
        // Two distinct goods give the count, and the total is 3 × 1.60 + 2 × 1.90 = 4.80 + 3.80 =
        // 8.60.
        Assert.Equal("8.60", Get<Span>(goods, "footerTotal").Text);
        Phone.Run(() => Get<Picker>(goods, "GoodsGroup").SelectedItem = "ცომეული");
        // Filtering by group replaces the list rows, so only that group's goods remain, in this
        // order.
        Assert.Equal(new[] { "ხაჭაპური იმერული", "პური შოთი" }, Rows<MyGoods.Item>(goods, "ListViewG").Select(g => g.GoodsName));
        Finish(goods, doc);
        Assert.Equal("8.60", Get<Span>(doc, "footerTotal").Text);

        // Picking pay type index 1 makes the amount required, so the next save is refused until an
        // amount is typed.
        Phone.Run(() => Get<Picker>(doc, "PayTypeID").SelectedIndex = 1);
        Click(doc, "btnSave");
        WaitForDialog("თანხა არ არის მითითებული");
        Phone.Run(() => Get<Entry>(doc, "DocAmount").Text = "");
        Click(doc, "btnSave");
        // The dialog list keeps earlier dialogs, so waiting for a count of two is what proves the
        // emptied amount was refused a second time.
        Phone.WaitFor(() => Phone.Dialogs.Count(d => d.Contains("თანხა არ არის მითითებული")) == 2);
        Phone.Run(() => Get<Entry>(doc, "DocAmount").Text = "8.60");
        Phone.Run(() => Get<Entry>(doc, "iNote").Text = "კარებთან");
        // The save runs while the server holds its answer, which checks that the UI thread is not
        // blocked by the request.
        WhileServerWaits(() => Click(doc, "btnSave"));

        // The seed data holds one document, as the refused-save test's single-document check
        // shows, so the first saved document gets number 000002.
        Assert.Contains("დოკუმენტი დარეგისტრირდა წარმატებით" + Environment.NewLine + "No: 000002", WaitForDialog("No:"));
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        var saved = SavedDocument();
        Assert.Equal(1, (int)saved["DocTypeID"]);
        Assert.Equal(1, (int)saved["BuyPointID"]);
        Assert.Equal(0, (int)saved["StatusA"]);
        Assert.Equal(8.6m, (decimal)saved["Payed"]);
        Assert.Equal("კარებთან", (string)saved["Note"]);
        // Each line is formatted as goods account, quantity and price, which ties the 1.6 override
        // and the server price to the stored lines.
        Assert.Equal(new[] { "101:3:1.60", "102:2:1.90" }, saved["Lines"].Select(l => $"{l["GoodsAccID"]}:{(decimal)l["Quantity"]:0.###}:{(decimal)l["Price"]:0.00}"));
        // A successful sale also flags the buy point as visited in the app's cached buy point
        // list.
        Assert.True(Instance.xBuyPoints.Single(b => b.BuyPointID == 1).Visited);
    }

    [Fact]
    public void SavingWithoutABuyPointIsRefused()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnReturn");
        // The goods are set directly, with a quantity of 1 on a clone, so the missing buy point is
        // the only reason left for refusing the save.
        Phone.Run(() => Instance.DocGoods = Instance.xGoods108.Take(1).Select(g => { var c = g.Clone; c.QuantityR = 1; return c; }).ToList());
        Click(doc, "btnSave");
        WaitForDialog("სავაჭრო წერტილი არ არის მითითებული");
        // Only the seed document remains, so the refused save sent nothing to the server.
        Assert.Single(Server.Data["Documents"]);
    }

    [Fact]
    public void OrderKeepsItsDeliveryDateAndReturnItsReason()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnOrder");
        // An order's delivery date starts one day ahead of today.
        Assert.Equal(DateTime.Today.AddDays(1), Get<DatePicker>(doc, "Delivery").Date);
        PickBuyPoint(doc, "გუდვილი");
        Finish(PickGoods(doc, ("4860001000036", "4", null)), doc);
        Click(doc, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        Assert.Equal(2, (int)SavedDocument()["DocTypeID"]);
        // The delivery date is stored as a yyyy-MM-dd string, not as a date value.
        Assert.Equal(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), (string)SavedDocument()["FormDateB"]);
        // No price was typed, so the price 5.50 comes from the server's goods list for this buy
        // point.
        Assert.Equal("103:4:5.50", string.Join(",", SavedDocument()["Lines"].Select(l => $"{l["GoodsAccID"]}:{(decimal)l["Quantity"]:0.###}:{(decimal)l["Price"]:0.00}")));

        doc = Open(menu, "btnReturn");
        PickBuyPoint(doc, "B003");
        Finish(PickGoods(doc, ("4860001000043", "1", null)), doc);
        Phone.Run(() => Get<Picker>(doc, "ReturnReason").SelectedIndex = 1);
        Click(doc, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        Assert.Equal(3, (int)SavedDocument(1)["DocTypeID"]);
        // The return reason at picker index 1 is stored in ListB as 2.
        Assert.Equal(2, (int)SavedDocument(1)["ListB"]);
    }

    [Fact]
    public void PaymentIsStoredAndLowersTheBalance()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnPay");
        PickBuyPoint(doc, "ნიკორა");
        Click(doc, "btnSave");
        WaitForDialog("მიუთითეთ თანხა");
        Phone.Run(() => Get<Entry>(doc, "Amount").Text = "");
        Click(doc, "btnSave");
        Phone.WaitFor(() => Phone.Dialogs.Count(d => d.Contains("მიუთითეთ თანხა")) == 2);

        Phone.Run(() => Get<Entry>(doc, "Amount").Text = "50");
        WhileServerWaits(() => Click(doc, "btnSave"));
        WaitForDialog("ოპერაცია დასრულდა წარმატებით");
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        Assert.Equal(100.5m, (decimal)Server.Data["BuyPoints"][0]["Saldo"]);
        Assert.Equal(50m, (decimal)SavedDocument()["Amount"]);
    }

    [Fact]
    public void OperatorParksASaleReopensItAndDeletesIt()
    {
        // Logging in with this tax ID gives a different start menu setup, in which a sale also
        // shows the Delivery picker.
        var menu = LogIn("404928673");
        var doc = Open(menu, "btnSale");
        Assert.True(Get<DatePicker>(doc, "Delivery").IsVisible);
        PickBuyPoint(doc, "ნიკორა");
        // The goods page is opened while the server holds its answer; the list is filled only once
        // the answer arrives, which Pick waits for.
        WhileServerWaits(() => Toolbar(doc, "საქონელი"));
        var goods = Pick(WaitFor<Goods>(), ("4860001000043", "5", null));
        // This login's goods list lacks an item that the default login sees.
        Assert.DoesNotContain(Rows<MyGoods.Item>(goods, "ListViewG"), g => g.GoodsName == "ხაჭაპური იმერული");
        Finish(goods, doc);
        // Reopening the goods page for an already picked line changes its quantity from 5 to 6
        // rather than adding a second line.
        goods = PickGoods(doc, ("4860001000043", "6", null));
        // Another group and back reloads the list: the edit stays.
        Phone.Run(() => { Get<Picker>(goods, "GoodsGroup").SelectedIndex = 1; Get<Picker>(goods, "GoodsGroup").SelectedIndex = 0; });
        Finish(goods, doc);
        Phone.Run(() => Get<Picker>(doc, "PayTypeID").SelectedIndex = 2);

        Phone.Answer(true);
        Toolbar(doc, "ჩაკეცვა");
        Phone.WaitFor(() => Phone.CurrentPage == menu);
        var parked = Rows<DocEdit>(menu, "ListViewD").Single();
        // The parked entry shows the buy point and a total of 6.00, which is 6 × 1.00 for this
        // goods.
        Assert.Equal("მარკეტი ნიკორა   6.00 ₾", parked.DocDescription);

        Tap(Get<ListView>(menu, "ListViewD"), parked);
        var reopened = WaitFor<Document>();
        Assert.Equal("6.00", Get<Span>(reopened, "footerTotal").Text);
        // The reopened document keeps the pay type chosen before parking, index 2.
        Assert.Equal(2, Get<Picker>(reopened, "PayTypeID").SelectedIndex);
        Phone.Run(() => reopened.Navigation.PopAsync());
        Phone.WaitFor(() => Phone.CurrentPage == menu);

        Phone.Answer(true);
        Menu(Get<ListView>(menu, "ListViewD"), parked, "წაშლა");
        // The parked documents frame hides once the last parked document is deleted.
        Phone.WaitFor(() => !Get<Frame>(menu, "frmMinDocs").IsVisible);
        Assert.Empty(Instance.MinimizedDocs);
    }

    [Fact]
    public void RemovingALineOrEditingItInGoodsViewUpdatesTheTotals()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnSale");
        PickBuyPoint(doc, "გუდვილი");
        Finish(PickGoods(doc, ("4860001000012", "2", null), ("4860001000029", "1", null)), doc);
        // The totals come from the server's prices for this buy point, which differ from those in
        // the first test.
        Assert.Equal("4.90", Get<Span>(doc, "footerTotal").Text);

        Phone.Answer(true);
        Menu(Get<ListView>(doc, "ListViewG"), Rows<MyGoods.Item>(doc, "ListViewG")[1], "წაშლა");
        // The second line is removed after the confirmation, and the footer total drops to 2.90.
        Phone.WaitFor(() => Get<Span>(doc, "footerTotal").Text == "2.90");

        Tap(Get<ListView>(doc, "ListViewG"), Rows<MyGoods.Item>(doc, "ListViewG")[0]);
        var view = WaitFor<GoodsView>();
        Phone.Run(() =>
        {
            Get<Entry>(view, "popQuantity").Text = "4";
            Get<Entry>(view, "popQuantity").SendCompleted();
            Get<Entry>(view, "popPrice").Text = "2";
            Get<Entry>(view, "popPrice").SendCompleted();
        });
        Phone.WaitFor(() => Phone.CurrentPage == doc);
        // The edited line alone remains, at 4 × 2 = 8.00, with a count of 1.
        Assert.Equal("8.00", Get<Span>(doc, "footerTotal").Text);
        Assert.Equal("1", Get<Span>(doc, "footerCount").Text);
    }

    [Fact]
    public void BuyPointsSearchFilterViewAndNewCustomer()
    {
        var menu = LogIn();
        var doc = Open(menu, "btnSale");
        Tap(Get<ListView>(doc, "ListViewB"), Rows<object>(doc, "ListViewB")[0]);
        var points = WaitFor<BuyPoints>();
        Assert.Equal("3", Get<Span>(points, "footerCount").Text);
        // The footer shows the three seed buy points and the sum of their figures, 170.50.
        Assert.Equal("170.50", Get<Span>(points, "footerTotal").Text);
        Phone.Run(() => Get<SearchBar>(points, "Search").Text = "B00");
        // The search matches all three buy points by their B00 code prefix.
        Assert.Equal(3, Rows<MyBuyPoints.Item>(points, "ListViewB").Count);
        Phone.Run(() => Get<Switch>(points, "VisitDay").IsToggled = true);
        // With the visit-day switch on, B001 always shows; B003 shows only when today's DayOfWeek
        // is 1, 3 or 5, that is Monday, Wednesday or Friday.
        Assert.Equal(new[] { "B001" }.Concat(new[] { 1, 3, 5 }.Contains((int)DateTime.Today.DayOfWeek) ? new[] { "B003" } : new string[0]),
            Rows<MyBuyPoints.Item>(points, "ListViewB").Select(b => b.BCode));
        // The switch state is kept in the app's saved properties as the string "True".
        Assert.Equal("True", Phone.App.Properties["VisitDay"]);

        var nikora = Rows<MyBuyPoints.Item>(points, "ListViewB")[0];
        PhoneActions.Actions.Clear();
        Menu(Get<ListView>(points, "ListViewB"), nikora, "დავურეკოთ");
        Menu(Get<ListView>(points, "ListViewB"), nikora, "ვებ-გვერდი");
        Assert.Equal(new[] { "dial 0322100001", "browse http://127.0.0.1/nikora" }, PhoneActions.Actions);

        WhileServerWaits(() => Menu(Get<ListView>(points, "ListViewB"), nikora, "დათვალიერება"));
        var card = WaitFor<BuyPointView>();
        WaitForRows(card, "ListViewInfo");
        var info = Rows<System.Collections.Generic.KeyValuePair<string, string>>(card, "ListViewInfo");
        // The card's info rows are filled from the server's answer, which WaitForRows waited for.
        Assert.Contains(info, p => p.Key == "ორგანიზაციის დირექტორი / ხელმძღვანელი" && p.Value == "ზურაბ ხარაიშვილი");
        Assert.Contains(info, p => p.Key == "განფასება" && p.Value == "საბითუმო");
        Assert.True(Get<Frame>(card, "frmPhoto").IsVisible);
        Menu(Get<ListView>(card, "ListViewInfo"), info[1], "კოპირება");
        Assert.Equal("საიდენტიფიკაციო N: 204566789", Clipboard.Text);
        Menu(Get<ListView>(card, "ListViewInfo"), info[1], "დავურეკოთ");
        // Calling from the card dials the same number as calling from the buy point list.
        Assert.Equal("dial 0322100001", PhoneActions.Actions.Last());
        Click(card, "btnClose");
        Phone.WaitFor(() => Phone.CurrentPage == points);

        Menu(Get<ListView>(points, "ListViewB"), nikora, "დამატება");
        var customer = WaitFor<Customer>();
        Click(customer, "btnSave");
        // Saving a new customer with empty required fields is refused with a dialog.
        Assert.Contains("ველების შევსება აუცილებელია", WaitForDialog("ველების"));
        Phone.Run(() =>
        {
            Get<Entry>(customer, "TaxID").Text = "211111111";
            Get<Entry>(customer, "TaxID").SendCompleted();
        });
        // Completing the tax ID looks the company up and fills its name and payer status.
        Assert.Equal("შპს ახალი კლიენტი", Get<Entry>(customer, "Name").Text);
        Assert.Equal("გადამხდელი", Get<Entry>(customer, "isPayer").Text);
        Phone.Run(() =>
        {
            Get<Editor>(customer, "Address").Text = "ისანი, ქეთევან დედოფლის 3";
            Get<Entry>(customer, "Mobile").Text = "599000000";
        });
        Click(customer, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == doc);
        Assert.Equal("შპს ახალი კლიენტი", Instance.SelectedBuyPoint.BName);
        // The new customer becomes the selected buy point with ID 4, after the three seed buy
        // points.
        Assert.Equal(4, Instance.SelectedBuyPoint.BuyPointID);
        // The server stores it as the fourth buy point, with its VAT status spelled out in full.
        Assert.Equal("დღგ-ის გადამხდელი", (string)Server.Data["BuyPoints"][3]["VatValue"]);
    }
}
