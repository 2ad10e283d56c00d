using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LANTADEX;
using Phone;
using Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh server stand-in (its seed data) and starts the app in the phone
/// stand-in, pointed at that server through the app's UserServiceUrl setting, on a phone whose
/// stored IMEI is the seed users' 304 unless the test gives another.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly CompanyServer Server;
    protected PhoneHost Phone;

    protected AppTest()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = CompanyServer.Start(port);
    }

    /// <summary>
    /// Lets the app finish what it is doing (no request left at the server and nothing left for
    /// the UI thread, for a while), so nothing of it runs on into the next start or test.
    /// </summary>
    void Settle()
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        for (int quiet = 0; Phone != null && quiet < 3 && DateTime.UtcNow < until; Thread.Sleep(50))
            quiet = Server.Pending == 0 && Phone.Ui.Invoke(() => { }).Wait(5000) ? quiet + 1 : 0;
    }

    /// <summary>A handler that threw would have ended the app on a phone.</summary>
    public void Dispose()
    {
        Settle();
        Server.Dispose();
        if (Phone == null) return;
        var errors = Phone.Run(() => { var e = Phone.Ui.Errors.ToList(); Phone.Ui.Errors.Clear(); return e; });
        Assert.Empty(errors);
    }

    protected Page StartApp(Dictionary<string, object> saved = null)
    {
        Settle();
        saved = saved ?? new Dictionary<string, object>();
        saved["UserServiceUrl"] = Server.Url;
        if (!saved.ContainsKey("IMEI")) saved["IMEI"] = "304";
        // Each start is a new app process: nothing cached by an earlier one.
        Instance.xHall = null;
        Instance.SelectedHall = null;
        Instance.xMenu = null;
        Instance.xChatMembers = null;
        Instance.xChatMessages = null;
        Instance.MinimizedDocs = null;
        Phone = PhoneHost.Start(() => new App(), saved);
        return Phone.CurrentPage;
    }

    /// <summary>Logs in through the Login page and returns the start menu.</summary>
    protected Page LogIn(string taxID = "000000000", string pin = null)
    {
        var login = StartApp();
        Phone.Run(() => Get<Entry>(login, "TaxID").Text = taxID);
        Click(login, "btnLogin");
        if (pin != null)
        {
            var popup = WaitFor<LANTADEX.Popups.PIN>();
            Phone.Run(() => Get<Entry>(popup, "txtPIN").Text = pin);
            Click(popup, "btnOK");
        }
        return WaitFor<LANTADEX.Pages.StartMenu>();
    }

    protected LANTADEX.Pages.Document Open(Page menu, string button)
    {
        Click(menu, button);
        return WaitFor<LANTADEX.Pages.Document>();
    }

    protected void PickBuyPoint(LANTADEX.Pages.Document doc, string search)
    {
        Tap(Get<ListView>(doc, "ListViewB"), Rows<object>(doc, "ListViewB")[0]);
        var points = WaitFor<LANTADEX.Pages.BuyPoints>();
        Phone.Run(() => Get<SearchBar>(points, "Search").Text = search);
        Tap(Get<ListView>(points, "ListViewB"), Rows<object>(points, "ListViewB").Single());
        Phone.WaitFor(() => Phone.CurrentPage == doc);
    }

    /// <summary>Picks each goods by its barcode, types the quantity and, where given, the price.</summary>
    protected LANTADEX.Pages.Goods PickGoods(LANTADEX.Pages.Document doc, params (string barCode, string quantity, string price)[] lines)
    {
        Toolbar(doc, "საქონელი");
        return Pick(WaitFor<LANTADEX.Pages.Goods>(), lines);
    }

    protected LANTADEX.Pages.Goods Pick(LANTADEX.Pages.Goods goods, params (string barCode, string quantity, string price)[] lines)
    {
        WaitForRows(goods, "ListViewG");
        foreach (var line in lines)
        {
            Tap(Get<ListView>(goods, "ListViewG"), Rows<LANTADEX.Classes.MyGoods.Item>(goods, "ListViewG").First(g => g.BarCode == line.barCode));
            Phone.Run(() =>
            {
                Get<Entry>(goods, "popQuantity").Text = line.quantity;
                Get<Entry>(goods, "popQuantity").SendCompleted();
                if (line.price != null) Get<Entry>(goods, "popPrice").Text = line.price;
                Get<Button>(goods, "popCheck").SendClicked();
            });
        }
        return goods;
    }

    protected void Finish(LANTADEX.Pages.Goods goods, LANTADEX.Pages.Document doc)
    {
        Click(goods, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == doc);
    }

    /// <summary>Saves a sale of one goods for the buy point, paid by transfer, and returns to the menu.</summary>
    protected void SaveSale(Page menu, string buyPoint, string barCode, string quantity)
    {
        var doc = Open(menu, "btnSale");
        PickBuyPoint(doc, buyPoint);
        Finish(PickGoods(doc, (barCode, quantity, null)), doc);
        Phone.Run(() => Get<Picker>(doc, "PayTypeID").SelectedIndex = 3);
        Click(doc, "btnSave");
        Phone.WaitFor(() => Phone.CurrentPage == menu);
    }

    /// <summary>
    /// Takes the step on the UI thread while the server holds its answers, as a slow network
    /// would: once a request waits, the UI thread must still be free, as a phone's must be.
    /// </summary>
    protected void WhileServerWaits(Action step)
    {
        Server.Open.Reset();
        try
        {
            var taken = Phone.Ui.Invoke(step);
            var until = DateTime.UtcNow.AddSeconds(5);
            while (Server.Pending == 0 && DateTime.UtcNow < until) Thread.Sleep(20);
            Assert.True(Server.Pending > 0 && taken.Wait(5000) && Phone.Ui.Invoke(() => { }).Wait(5000), "The UI thread waited for the server.");
        }
        finally { Server.Open.Set(); }
    }

    /// <summary>Shows the camera an EAN-13 barcode, as the scanner view's camera would.</summary>
    protected void Scan(ZXing.Net.Mobile.Forms.ZXingScannerView scanner, string code)
    {
        var image = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.EAN_13, Options = { Width = 300, Height = 120 } }.Write(code);
        scanner.ProcessFrame(image.Pixels, image.Width, image.Height);
    }

    protected static IEnumerable<Element> Descendants(Element element)
        => ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

    /// <summary>Taps the row that shows the item.</summary>
    protected void Tap(ListView list, object item) => Phone.Run(() => list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null));

    /// <summary>Long-presses the row that shows the item and picks the context menu entry.</summary>
    protected void Menu(ListView list, object item, string entry) => Phone.Run(() =>
    {
        var cell = (Cell)list.ItemTemplate.CreateContent();
        cell.BindingContext = item;
        ((IMenuItemController)cell.ContextActions.First(m => m.Text == entry)).Activate();
    });

    protected void Toolbar(Page page, string text) => Phone.Run(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate());

    protected List<T> Rows<T>(Element page, string list) => Phone.Run(() => Get<ListView>(page, list).ItemsSource.Cast<T>().ToList());

    protected T Get<T>(Element page, string name) => Phone.Run(() => page.FindByName<T>(name));

    protected void Click(Element page, string button) => Phone.Run(() => page.FindByName<Button>(button).SendClicked());

    protected T WaitFor<T>() where T : Page => (T)Phone.WaitFor(() => Phone.CurrentPage as T);

    protected string WaitForDialog(string part) => Phone.WaitFor(() => Phone.Dialogs.FirstOrDefault(d => d.Contains(part)));

    /// <summary>Waits until the list, filled from the server's answer, has rows to show.</summary>
    protected void WaitForRows(Element page, string list) => Phone.WaitFor(() => Get<ListView>(page, list).ItemsSource != null);
}
