/*
 * Unit tests for the order model. An order's total is its rows plus the selected hall's service
 * fee minus a percent discount taken off the rows only. An order row formats its own cells, and a
 * blank row serves as the column header.
 */
using LANTADEX;
using LANTADEX.Classes;
using Xunit;

public class RestOrderTests
{
    [Fact]
    public void TotalAddsTheHallFeeAndTakesTheDiscountOffTheRows()
    {
        // The fee comes from the static selected hall and is a percent of the rows: 10% of 60 + 40
        // = 10, and Sale 5 takes 5 off those 100, so the total is 100 + 10 - 5 = 105.
        Instance.SelectedHall = new RestHalls.Item { RESp = 10 };
        var order = new RestOrder { Sale = 5 };
        order.Rows.Add(new RestOrder.Item { GoodsAccID = 1, Quantity = 2, Price = 30, Amount = 60 });
        order.Rows.Add(new RestOrder.Item { GoodsAccID = 2, Quantity = 1, Price = 40, Amount = 40, isNew = true });

        Assert.Equal(10m, order.RESp());
        Assert.Equal(5m, order.Discount());
        Assert.Equal(105m, order.Total());

        // 15 % of 43.50 is 6.525: rounded half away from zero, as the app's other amounts are.
        var midpoint = new RestOrder { Sale = 15 };
        // The hall is still selected here, so its fee adds 4.35 to the 43.50 and the total is
        // 43.50 + 4.35 - 6.53 = 41.32.
        midpoint.Rows.Add(new RestOrder.Item { GoodsAccID = 1, Quantity = 1, Price = 43.5m, Amount = 43.5m });
        Assert.Equal(6.53m, midpoint.Discount());
        Assert.Equal(41.32m, midpoint.Total());

        // With no hall the fee falls to 0 and the total is 100 - 5 = 95. Clearing the static also
        // keeps later tests free of this hall.
        Instance.SelectedHall = null;
        Assert.Equal(0m, order.RESp());
        Assert.Equal(95m, order.Total());
    }

    [Fact]
    public void BlankItemShowsTheColumnCaptionsAndRowsShowTheirValues()
    {
        // A blank item returns the column captions from the same properties that show values on a
        // real row.
        var header = new RestOrder.Item();
        Assert.Equal(new[] { "საქონელი", "რაოდ.", "ფასი", "ჯამი" },
            new[] { header.GoodsName, header.QuantityString, header.PriceString, header.AmountString });

        // The quantity keeps only its significant decimals (-1.5), while price and amount always
        // show two.
        var row = new RestOrder.Item { GoodsAccID = 7, GoodsName = "Tea", Quantity = -1.5m, Price = 2, Amount = -3, isNew = true };
        Assert.Equal(new[] { "Tea", "-1.5", "2.00", "-3.00" },
            new[] { row.GoodsName, row.QuantityString, row.PriceString, row.AmountString });
        // A negative quantity paints the row red, and a new, unsaved row is shown in bold.
        Assert.Equal(Xamarin.Forms.Color.Red, row.isNegQuantity);
        Assert.Equal(Xamarin.Forms.FontAttributes.Bold, row.isNewColor);
    }
}
