/*
 * UI tests that drive the restaurant pages through the shared app harness. Each test logs in,
 * picks a hall from an action sheet, opens a table tile and adds goods by tapping the category,
 * group and goods tiles. It then checks labels, popups, preview lines and what the fake server
 * stored in its orders and printed tickets. Page work runs on the UI thread through Phone.Run, and
 * Phone.WaitFor polls until the asynchronous loads settle. A dialog's reply is queued with
 * Phone.Answer before the action that raises it, because the page waits on that dialog.
 */
using System;
using System.IO;
using System.Linq;
using LANTADEX;
using LANTADEX.Classes;
using LANTADEX.Pages;
using LANTADEX.Popups;
using Xamarin.Forms;
using Xunit;

public class RestaurantTests : AppTest
{
    /// <summary>
    /// The reply is queued before the click, because the hall button opens the hall sheet first.
    /// The wait lasts until the title matches and the tables have loaded.
    /// </summary>
    RestHall OpenHall(Page menu, string hall)
    {
        Phone.Answer(hall);
        Click(menu, "btnRestHall");
        var page = WaitFor<RestHall>();
        Phone.WaitFor(() => page.Title == hall && Tiles(page, "myFL").Length > 0);
        return page;
    }

    /// <summary>The texts of each tile (table, category, group or goods) in a flex layout.</summary>
    string[][] Tiles(Element page, string layout) => Phone.Run(() => Get<FlexLayout>(page, layout).Children
        .Select(f => Descendants(f).OfType<Label>().Select(l => l.Text).ToArray()).ToArray());

    /// <summary>
    /// A tile is matched by the text of its first label. The wait covers tiles that are still being
    /// built, and the tap is sent through the tile's first gesture recognizer.
    /// </summary>
    void TapTile(Element page, string layout, string text)
    {
        var tile = Phone.WaitFor(() => Get<FlexLayout>(page, layout).Children.FirstOrDefault(f => Descendants(f).OfType<Label>().First().Text == text));
        Phone.Run(() => ((TapGestureRecognizer)tile.GestureRecognizers[0]).SendTapped(tile));
    }

    RestTable OpenTable(RestHall hall, string n)
    {
        TapTile(hall, "myFL", n);
        return WaitFor<RestTable>();
    }

    /// <summary>
    /// Goods are reached through the menu button, then a category tile, then a group tile. Each
    /// goods tap adds one unit, so tapping the same goods twice gives one row with quantity 2.
    /// </summary>
    void AddGoods(RestTable table, string category, string group, params string[] goods)
    {
        Click(table, "btnMenu");
        TapTile(table, "flexMenu", category);
        TapTile(table, "flexMenu", group);
        foreach (var g in goods) TapTile(table, "flexMenu", g);
    }

    T Popup<T>() where T : Page => WaitFor<T>();

    /// <summary>
    /// The preview's text is read line by line from the labels in its Lines stack.
    /// </summary>
    System.Collections.Generic.List<string> PreviewLines(PrintPreview preview)
        => Phone.Run(() => Get<StackLayout>(preview, "Lines").Children.OfType<Label>().Select(l => l.Text).ToList());

    /// <summary>Orders the goods at the free table 1 and saves, back to the hall.</summary>
    void OrderAtTableOne(RestHall hall, string goods)
    {
        var table = OpenTable(hall, "1");
        AddGoods(table, "საჭმელი", "ცხელი კერძები", goods);
        Click(table, "btnSave");
        // A non-empty amount on the first tile shows that the hall has reloaded with the saved
        // order.
        Phone.WaitFor(() => Phone.CurrentPage == hall && Tiles(hall, "myFL")[0][1] != "");
    }

    [Fact]
    public void HallsOpenBySheetOrAtOnceSwipeAndRefreshIcons()
    {
        var menu = LogIn();
        Click(menu, "btnRestHall");
        var hall = WaitFor<RestHall>();
        // The sheet dismissed: no hall and no menu yet, so refreshing the icons does nothing.
        Toolbar(hall, Phone.Run(() => hall.ToolbarItems[0].Text));
        // The hall toolbar item shows the sheet again, and this time the queued answer picks the
        // hall.
        Phone.Answer("მთავარი დარბაზი");
        Toolbar(hall, "დარბაზი");
        Phone.WaitFor(() => hall.Title == "მთავარი დარბაზი" && Tiles(hall, "myFL").Length > 0);
        // The dialog log records the sheet's title, its options and the answer chosen.
        Assert.Contains("sheet [აირჩიეთ დარბაზი] მთავარი დარბაზი | ტერასა -> მთავარი დარბაზი", Phone.Dialogs);
        var tiles = Tiles(hall, "myFL");
        // Table 1 is free, so its amount and waiter are empty. Table 2 holds an open order of
        // 33.00.
        Assert.Equal(new[] { "1", "", "" }, tiles[0]);
        Assert.Equal(new[] { "2", "33.00", "გიორგი" }, tiles[1]);

        // The swipe runs while the server holds its reply, so the title is shown to change to the
        // next hall before that hall's tables arrive. The terrace has two of them.
        WhileServerWaits(() => Get<SwipeGestureRecognizer>(hall, "leftSwipeRec").SendSwiped(Get<FlexLayout>(hall, "myFL"), SwipeDirection.Left));
        Assert.Equal("ტერასა", hall.Title);
        Phone.WaitFor(() => Tiles(hall, "myFL").Length == 2);
        Phone.Run(() => Get<SwipeGestureRecognizer>(hall, "rightSwipeRec").SendSwiped(Get<FlexLayout>(hall, "myFL"), SwipeDirection.Right));
        Assert.Equal("მთავარი დარბაზი", hall.Title);

        // Deleting the icons folder first makes the refresh download the images anew, and the
        // folder must then hold exactly the two expected files.
        string icons = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Icons");
        if (Directory.Exists(icons)) Directory.Delete(icons, true);
        Toolbar(hall, Phone.Run(() => hall.ToolbarItems[0].Text));
        WaitForDialog("ფოტოების განახლება დასრულებულია!");
        Assert.Equal(new[] { "4860001000012", "4860001000050" }, Directory.GetFiles(icons).Select(Path.GetFileName).OrderBy(f => f));

        // The second user's account has its own hall and menu names. This user also lacks the
        // discount right, so the discount toolbar item only shows a refusal.
        menu = LogIn("205123456", "1234");
        Click(menu, "btnRestHall");
        hall = WaitFor<RestHall>();
        Assert.Equal("Bar Hall", hall.Title);
        Assert.Equal(new[] { "1", "", "" }, Phone.WaitFor(() => Tiles(hall, "myFL").FirstOrDefault()));
        var table = OpenTable(hall, "1");
        Assert.Equal(new[] { "sachmeli", "sasmeli" }, Tiles(table, "flexMenu").Select(t => t[0]));
        Toolbar(table, "Discount");
        WaitForDialog("თქვენ არ გაქვთ ფასდაკლების გაკეთების უფლება");
    }

    [Fact]
    public void FreeTableTakesAnOrderAndSavesItWithKitchenTickets()
    {
        var menu = LogIn();
        var hall = OpenHall(menu, "მთავარი დარბაზი");
        var table = OpenTable(hall, "1");
        Assert.Equal(new[] { "საჭმელი", "სასმელი" }, Tiles(table, "flexMenu").Select(t => t[0]));
        AddGoods(table, "საჭმელი", "ცხელი კერძები", "ხინკალი", "ხინკალი", "მწვადი");
        AddGoods(table, "სასმელი", "ცხელი სასმელები", "ყავა");
        var rows = Rows<RestOrder.Item>(table, "listOrder");
        Assert.Equal(new[] { "ხინკალი:2", "მწვადი:1", "ყავა:1" }, rows.Select(r => $"{r.GoodsName}:{r.QuantityString}"));
        // The total label sums the row amounts and the hall fee.
        Assert.Equal("24.09", Get<Label>(table, "lblTotal").Text);

        // Tapping a row opens an action sheet, and the queued answer chooses the quantity change.
        Phone.Answer("რაოდენობის შეცვლა");
        Tap(Get<ListView>(table, "listOrder"), rows[0]);
        var quantity = Popup<RestGoodsInfo>();
        // The plus button adds one to whatever the entry holds: 2.5 becomes 3.5.
        Phone.Run(() => { Get<Entry>(quantity, "Quantity").Text = "2.5"; Get<ImageButton>(quantity, "btnPlus").SendClicked(); });
        Assert.Equal("3.5", Get<Entry>(quantity, "Quantity").Text);
        Phone.Run(() => { Get<Entry>(quantity, "Quantity").Text = "10"; quantity.ConfirmAttendanceClicked(null, null); });
        Phone.WaitFor(() => Rows<RestOrder.Item>(table, "listOrder")[0].Quantity == 10);

        // The discount reuses the same goods popup, and its quantity entry is read as a percent.
        Toolbar(table, "ფასდაკლება");
        var discount = Popup<RestGoodsInfo>();
        Phone.Run(() => { Get<Entry>(discount, "Quantity").Text = "10"; discount.ConfirmAttendanceClicked(null, null); });
        Phone.WaitFor(() => Get<StackLayout>(table, "stackDiscount").IsVisible);
        // Both the 10% discount and the 10% fee are taken on the 31.50 of rows, so the total is
        // 31.50 + 3.15 - 3.15 = 31.50. The discount row appears only once a discount is set.
        Assert.Equal("3.15", Get<Label>(table, "lblDiscount").Text);
        Assert.Equal("3.15", Get<Label>(table, "lblRESp").Text);
        Assert.Equal("31.50", Get<Label>(table, "lblTotal").Text);

        Toolbar(table, "სტუმარი");
        var guests = Popup<Customers>();
        Phone.Run(() => Get<SearchBar>(guests, "Search").Text = "ნინო");
        // The search narrows the guest list to a single customer, and tapping that customer
        // returns to the table with the guest's name and code in the title.
        Tap(Get<ListView>(guests, "ListView"), Rows<MyCustomers.Item>(guests, "ListView").Single());
        Phone.WaitFor(() => Phone.CurrentPage == table);
        Assert.Equal("მაგიდა 1   ნინო ბერიძე   01001012345", table.Title);

        Toolbar(table, "Info");
        var info = Popup<RestTableInfo>();
        // The table info shows hall and table numbers, and document 0 because the order is not
        // saved yet.
        Assert.Equal(new[] { "1", "1", "0" }, new[] { "txtHall", "txtTable", "txt_Doc" }.Select(n => Get<Entry>(info, n).Text));
        Phone.Back();
        Phone.WaitFor(() => Phone.CurrentPage == table);

        Click(table, "btnSave");
        var preview = Popup<PrintPreview>();
        Assert.Contains(PreviewLines(preview), l => l.StartsWith("ყავა"));
        Phone.Back();
        // Closing the preview returns to the hall, and it waits until table 1's tile shows the
        // saved total.
        Phone.WaitFor(() => Phone.CurrentPage == hall && Tiles(hall, "myFL")[0][1] == "31.50");
        Assert.Equal(new[] { "1", "31.50", "გიორგი" }, Tiles(hall, "myFL")[0]);
        var ticket = Phone.WaitFor(() => Server.Printed.FirstOrDefault());
        // The kitchen ticket carries the food rows in Latin spelling and leaves out the coffee.
        Assert.Contains("xinkali", ticket);
        Assert.Contains("mtsvadi", ticket);
        Assert.DoesNotContain("kava", ticket);
        var order = Server.Data["Orders"].Last();
        Assert.Equal(2, (int)order["AccountA"]);
        // Rows are stored as goods ID and quantity, and the first row keeps the quantity edited to
        // 10.
        Assert.Equal(new[] { "201:10", "202:1", "203:1" }, order["Rows"].Select(r => $"{r["GoodsAccID"]}:{(decimal)r["Quantity"]:0.###}"));
        Assert.Equal(10, (int)order["Sale"]);
    }

    [Fact]
    public void PreReceiptShowsThePreviewOrPrintsOnThePrinter()
    {
        var menu = LogIn();
        var hall = OpenHall(menu, "მთავარი დარბაზი");
        var table = OpenTable(hall, "2");
        Toolbar(table, "ბეჭდვა");
        var preview = Popup<PrintPreview>();
        var lines = PreviewLines(preview);
        // Table 2 in this hall shows the pre-receipt as a preview, and the order on the server is
        // marked as printed.
        Assert.Equal("წინასწარი ქვითარი", lines[0]);
        Assert.Contains("მომსახურების საკომისიო: 3.00", lines);
        Assert.Equal(1, (int)Server.Data["Orders"][0]["Printed"]);
        Phone.Back();

        Phone.Run(() => table.Navigation.PopAsync());
        Phone.WaitFor(() => Phone.CurrentPage == hall);
        Phone.Run(() => Get<SwipeGestureRecognizer>(hall, "leftSwipeRec").SendSwiped(Get<FlexLayout>(hall, "myFL"), SwipeDirection.Left));
        // In the terrace the same print action sends the pre-receipt straight to the fake printer,
        // with the 3.00 fee on it.
        table = OpenTable(hall, "1");
        AddGoods(table, "საჭმელი", "ცხელი კერძები", "ხინკალი");
        AddGoods(table, "სასმელი", "სასმელები", "ლიმონათი ზედაზენი 0.5");
        Toolbar(table, "ბეჭდვა");
        var receipt = Phone.WaitFor(() => Server.Printed.FirstOrDefault());
        Assert.Contains("tsinastsari qvitari", receipt);
        Assert.Contains("3.00", receipt);

        // The terrace has no kitchen printer for food: the drinks ticket prints all the same.
        Click(table, "btnSave");
        // The pre-receipt was the first job, so the ticket from the save is the second.
        var ticket = Phone.WaitFor(() => Server.Printed.Skip(1).FirstOrDefault());
        Assert.Contains("limonati", ticket);
        Assert.DoesNotContain("xinkali", ticket);
        Phone.WaitFor(() => Phone.CurrentPage == hall);

        // Once the printers are stopped, printing surfaces the socket error text as a dialog.
        Server.StopPrinters();
        table = OpenTable(hall, "1");
        Toolbar(table, "ბეჭდვა");
        WaitForDialog("Connection refused");

        // Without the server no hall's tables load: the error shows and no earlier tiles stay.
        Server.Dispose();
        Phone.Run(() => table.Navigation.PopAsync());
        Phone.Run(() => Get<SwipeGestureRecognizer>(hall, "rightSwipeRec").SendSwiped(Get<FlexLayout>(hall, "myFL"), SwipeDirection.Right));
        Phone.WaitFor(() => hall.Title == "მთავარი დარბაზი" && Tiles(hall, "myFL").Length == 0);
        WaitForDialog("ვერ მოხერხდა სერვერთან დაკავშირება");
    }

    [Fact]
    public void ChangingTheTableAndMovingASavedRow()
    {
        var menu = LogIn();
        var hall = OpenHall(menu, "მთავარი დარბაზი");
        var table = OpenTable(hall, "2");
        Toolbar(table, "მაგიდის შეცვლა");
        // Changing the table lists every table except the current one, 1, 3 and 4. Picking 3 moves
        // the order there, and saving shows 33.00 on the third tile.
        var browse = Popup<RestHallBrowse>();
        Phone.WaitFor(() => Tiles(browse, "myFL").Length > 0);
        Assert.Equal(new[] { "1", "3", "4" }, Tiles(browse, "myFL").Select(t => t[0]));
        TapTile(browse, "myFL", "3");
        Phone.WaitFor(() => Phone.CurrentPage == table);
        Click(table, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == hall && Tiles(hall, "myFL")[2][1] == "33.00");
        Assert.Equal(3, (int)Server.Data["Orders"][0]["TableID"]);

        OrderAtTableOne(hall, "ხინკალი");

        table = OpenTable(hall, "1");
        // The row's action sheet answer moves the row instead of changing its quantity.
        Phone.Answer("მაგიდაზე გადატანა");
        Tap(Get<ListView>(table, "listOrder"), Rows<RestOrder.Item>(table, "listOrder").Single());
        browse = Popup<RestHallBrowse>();
        Phone.WaitFor(() => Tiles(browse, "myFL").Length > 0);
        // Now only table 3 is offered: when a row is moved, the browse lists the other tables that
        // hold orders.
        Assert.Equal(new[] { "3" }, Tiles(browse, "myFL").Select(t => t[0]));
        TapTile(browse, "myFL", "3");
        Phone.WaitFor(() => Phone.CurrentPage == hall);
        var moved = Server.Data["Orders"][0];
        // The moved row is appended after table 3's existing row, and the order amount grows to
        // include it.
        Assert.Equal(new[] { 202, 201 }, moved["Rows"].Select(r => (int)r["GoodsAccID"]));
        Assert.Equal(34.32m, (decimal)moved["Amount"]);
    }

    [Fact]
    public void ClosingWithAPayTypeAndCancellingAnOrder()
    {
        var menu = LogIn();
        var hall = OpenHall(menu, "მთავარი დარბაზი");
        var table = OpenTable(hall, "2");
        Toolbar(table, "მაგიდის დახურვა");
        var pay = Popup<Payments>();
        // A1 is the amount due. With 30 entered the sum falls short of 33.00, so the close button
        // stays disabled.
        Assert.Equal("33.00", Get<Label>(pay, "A1").Text);
        Assert.True(Get<Button>(pay, "btnB").IsVisible);
        Phone.Run(() => Get<Entry>(pay, "A2").Text = "30");
        Assert.False(Get<Button>(pay, "btnC").IsEnabled);
        Phone.Run(() => Get<Entry>(pay, "A2").Text = "50");
        // A3 is due minus given: 33.00 - 50 = -17.00, shown as the change.
        Assert.Equal("-17.00", Get<Label>(pay, "A3").Text);
        Click(pay, "btnC");
        var receipt = Popup<PrintPreview>();
        var lines = PreviewLines(receipt);
        Assert.Equal("საბოლოო ქვითარი", lines[0]);
        Assert.Contains("ანგარიშსწორება: ნაღდი", lines);
        Phone.Back();
        Phone.WaitFor(() => Phone.CurrentPage == hall && Tiles(hall, "myFL")[1][1] == "");
        // Closing with this button stores pay type 0 and frees table 2.
        Assert.Equal(0, (int)Server.Data["Orders"][0]["PayType"]);

        OrderAtTableOne(hall, "მწვადი");
        table = OpenTable(hall, "1");
        Toolbar(table, "მაგიდის დახურვა");
        pay = Popup<Payments>();
        // Declining the cashless confirmation leaves the payment popup open, and cancelling it
        // returns to the table.
        Phone.Answer(false);
        Click(pay, "btnB");
        WaitForDialog("უნაღდო");
        Assert.Same(pay, Phone.CurrentPage);
        pay.CancelAttendanceClicked(null, null);
        Phone.WaitFor(() => Phone.CurrentPage == table);

        // Confirming the cancellation frees table 1 and flags the last order as cancelled.
        Phone.Answer(true);
        Toolbar(table, "მაგიდის გაუქმება");
        Phone.WaitFor(() => Phone.CurrentPage == hall && Tiles(hall, "myFL")[0][1] == "");
        Assert.True((bool)Server.Data["Orders"].Last()["Cancelled"]);
    }
}
