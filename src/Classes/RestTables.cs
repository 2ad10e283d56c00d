using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class RestTables
    {
        public class Item
        {
            public int ID { get; set; }
            /// <summary>Table number.</summary>
            public int N { get; set; }
            public string Caption { get; set; }
            /// <summary>The open order; 0 when the table is free.</summary>
            public int HeaderID { get; set; }
            public int CustAccID { get; set; }
            public string Customer { get; set; }
            /// <summary>Waiter of the open order; empty when the table is free.</summary>
            public string UserName { get; set; }
            public decimal Amount { get; set; }
            public string AmountString
            {
                get
                {
                    if (this.Amount == decimal.Zero) return string.Empty;
                    return this.Amount.ToString("N2");
                }
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
