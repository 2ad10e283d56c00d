/*
 * Drives the Inventar count page end to end. OpenCount logs in, opens the page from the menu and
 * loads a count document by its number. Search types into a named search bar and presses its
 * search button. Stored reads back what the test server holds for a counted product. The tests
 * cover an unknown and a known document, typed and scanned barcodes, and saving a count with add,
 * replace and cancel.
 */
using System;
using System.Linq;
using LANTADEX.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

public class InventarTests : AppTest
{
    Inventar OpenCount(string number)
    {
        var menu = LogIn();
        Click(menu, "btnInventar");
        var page = WaitFor<Inventar>();
        Search(page, "DocId", number);
        return page;
    }

    /// <summary>
    /// The text is set before the search button is pressed, both inside one Phone.Run, so the
    /// page's search handler sees the new value.
    /// </summary>
    void Search(Page page, string bar, string text) => Phone.Run(() =>
    {
        Get<SearchBar>(page, bar).Text = text;
        Get<SearchBar>(page, bar).OnSearchButtonPressed();
    });

    /// <summary>
    /// Reads the Quantity of the first count's item whose GoodsAccID is 102 for barcode
    /// 4860001000029 and 101 for any other barcode; Single throws if no item or more than one
    /// matches, so a duplicated line also fails the test.
    /// </summary>
    decimal Stored(string barCode) => (decimal)Server.Data["Counts"][0]["Items"].Single(i => (int)i["GoodsAccID"] == (barCode == "4860001000029" ? 102 : 101))["Quantity"];

    [Fact]
    public void LoadingACountShowsItsDateAndNoteOrThatItIsNotFound()
    {
        var page = OpenCount("999");
        WaitForDialog("აღწერის დოკუმენტი 999 ვერ მოიძებნა");
        Assert.False(Get<StackLayout>(page, "stackGoods").IsVisible);
        // After a failed lookup the document number stays editable; after a successful one it is
        // locked.
        Assert.True(Get<SearchBar>(page, "DocId").IsEnabled);

        Search(page, "DocId", "1001");
        // ToString uses the current culture, so the expected month name follows the culture of the
        // machine running the test.
        Assert.Equal(DateTime.Today.ToString("dd MMMM yyyy"), Get<Label>(page, "DocDate").Text);
        Assert.Equal("წლიური აღწერა", Get<Label>(page, "DocNote").Text);
        Assert.True(Get<StackLayout>(page, "stackGoods").IsVisible);
        Assert.False(Get<SearchBar>(page, "DocId").IsEnabled);
    }

    [Fact]
    public void TypedAndScannedBarcodesCountAndAnotherProductIsRefused()
    {
        var page = OpenCount("1001");
        Search(page, "BarCode", "4860001000029");
        Assert.Equal("ბორჯომი 0.5", Get<Label>(page, "lblGoodsName").Text);
        Assert.Equal(" 80 ცალი", Get<Label>(page, "lblSaldo").Text);
        Assert.Equal("6", Get<Entry>(page, "Counted").Text);

        // Cleared here so that only the vibrations from the two scans below are compared at the
        // end.
        PhoneActions.Actions.Clear();
        var scanner = Get<ZXingScannerView>(page, "myScaner");
        Scan(scanner, "4860001000029");
        // One scan of the same barcode moves Counted from the 6 shown after typing to 12.
        Phone.WaitFor(() => Get<Entry>(page, "Counted").Text == "12");
        Scan(scanner, "4860001000012");
        WaitForDialog("თქვენ დაასკანერეთ სხვა პროდუქტი");
        // The refused scan leaves the count at 12.
        Assert.Equal("12", Get<Entry>(page, "Counted").Text);
        Assert.Equal(new[] { "vibrate 200 ms", "vibrate 1500 ms" }, PhoneActions.Actions);
    }

    [Fact]
    public void SavingStoresTheCountThenAddsOrReplacesAndCancelClears()
    {
        var page = OpenCount("1001");
        Search(page, "BarCode", "4860001000029");
        Phone.Run(() => Get<Entry>(page, "Counted").Text = "");
        Click(page, "btnSave");
        WaitForDialog("მიუთითეთ დათვლილი რაოდენობა");
        Phone.Run(() => Get<Entry>(page, "Counted").Text = "10");
        Click(page, "btnSave");
        // A saved count resets Counted to 0, and the barcode bar is cleared, as checked below.
        Phone.WaitFor(() => Get<Entry>(page, "Counted").Text == "0");
        Assert.Equal(10m, Stored("4860001000029"));
        Assert.Equal("ბოლო დათვლა: 10 ცალი", Get<Label>(page, "lblLastCount").Text);
        Assert.Equal(string.Empty, Get<SearchBar>(page, "BarCode").Text);

        Search(page, "BarCode", "4860001000029");
        Assert.Equal(" 10   გიორგი", Get<Label>(page, "lblQuantity").Text);
        // The answer is set before the click so the prompt raised by saving an already counted
        // product gets this choice; adding puts the new 6 on top of the stored 10, giving 16.
        Phone.Answer("დავუმატოთ");
        Click(page, "btnSave");
        Phone.WaitFor(() => Stored("4860001000029") == 16m);

        Search(page, "BarCode", "4860001000029");
        // Replacing overwrites the stored 16 with the 6 now in Counted.
        Phone.Answer("გადავაწეროთ");
        Click(page, "btnSave");
        Phone.WaitFor(() => Stored("4860001000029") == 6m);

        Search(page, "BarCode", "4860001000012");
        Assert.Equal("1", Get<Entry>(page, "Counted").Text);
        Click(page, "btnCancel");
        Assert.Equal(new[] { "", "", "0" }, new[] { Get<SearchBar>(page, "BarCode").Text, Get<Label>(page, "lblGoodsName").Text, Get<Entry>(page, "Counted").Text });
        Assert.True(Get<SearchBar>(page, "BarCode").IsEnabled);
        // Cancel stored nothing for the second product, so the count still holds a single item.
        Assert.Single(Server.Data["Counts"][0]["Items"]);
    }
}
