/*
 * Price list rows are read from JSON. Each row shows its price with its own currency and marks
 * rows that have a photo.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyPriceList
    {
        public class Item
        {
            public int GoodsID { get; set; }
            public decimal Price { get; set; }
            public string Currency { get; set; }
            public string BarCode { get; set; }
            public string GoodsName { get; set; }
            public string GroupName { get; set; }
            public string UnitName { get; set; }
            public bool hasPhoto { get; set; }

            /// <summary>
            /// A zero price is not blanked here; the price keeps two to four decimals before
            /// Currency.
            /// </summary>
            public string PriceString {get => (this.Price.ToString("# ##0.00##") + " " + this.Currency) ; }
            /// <summary>
            /// A fixed word follows the barcode only when hasPhoto is true.
            /// </summary>
            public string BarCodeString { get => (this.BarCode + "   " + (this.hasPhoto ? "ფოტო": "")) ; }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
