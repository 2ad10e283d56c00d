/*
 * Price rows pairing a GoodsID and TypeID with a price are read by serializing a JSON value to
 * text and deserializing a list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyPrices
    {
        public class Item
        {
            public int GoodsID { get; set; }
            public int TypeID { get; set; }
            public decimal Price { get; set; }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
