/*
 * Goods list rows are read from JSON, with the price shown to two decimals and the barcode joined
 * to its unit name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    class MyGoodsList
    {
        public class Item
        {
            public string BarCode { get; set; }
            public decimal Price { get; set; }
            public string GoodsName { get; set; }
            public string UnitName { get; set; }
            public string PriceString
            {
                get
                {
                    // A zero price shows as empty text; 1.5 gives "1.50 ₾" followed by three
                    // spaces.
                    return this.Price == decimal.Zero ? "" : this.Price.ToString("0.00") + " ₾   ";
                }
            }
            public string BarCodeString
            {
                get
                {
                    // Without a unit only the barcode shows; otherwise the result is, e.g.,
                    // "4860001 / kg".
                    if (string.IsNullOrEmpty(this.UnitName)) return this.BarCode;                    
                    return this.BarCode + " / " + this.UnitName;
                }
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
