/*
 * Shape of one printed receipt line. Amount is not stored: it is worked out from Quantity and
 * Price, so it always agrees with them.
 */
namespace LANTADEX.Classes
{
    public class RestOrderPrint
    {
        /// <summary>
        /// One receipt line: rows of the same goods summed.
        /// </summary>
        public class Item
        {
            public int GoodsAccID { get; set; }
            public string GoodsName { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            /// <summary>
            /// This value is not rounded; only AmountString rounds it. For example, 1.5 × 4.20
            /// gives 6.300, which shows as "6.30".
            /// </summary>
            public decimal Amount { get => this.Quantity * this.Price; }
            /// <summary>
            /// "0.###" drops trailing zeros and rounds past the third decimal: 2 shows as "2" and
            /// 1.2345 as "1.235".
            /// </summary>
            public string QuantityString { get => this.Quantity.ToString("0.###"); }
            public string PriceString { get => this.Price.ToString("N2"); }
            public string AmountString { get => this.Amount.ToString("N2"); }
        }
    }
}
