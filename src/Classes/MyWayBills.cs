/*
 * Turns the server's waybill list into typed rows: Instance writes the dynamic answer back to JSON
 * text and reads it as a list of Item.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyWayBills
    {
        public class Item
        {
            public int ID { get; set; }
            public int DocID { get; set; }
            public int BuyPointID { get; set; }
            public string WAYBILL_NUMBER { get; set; }
            public string BUYER_TIN { get; set; }
            public string BUYER_NAME { get; set; }
            public string END_ADDRESS { get; set; }
            public string BEGIN_DATE { get; set; }
            public decimal AMOUNT { get; set; }
            /// <summary>
            /// N2 means two decimals with group separators under the current culture. For example,
            /// an AMOUNT of 1234.5 shows as "1,234.50 ₾" under an English culture.
            /// </summary>
            public string AmountString { get => this.AMOUNT.ToString("N2") + " ₾"; }
        }
        public static List<Item> Instance(dynamic json)
        {
            // A JSON null gives null here, not an empty list.
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
