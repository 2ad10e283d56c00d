/*
 * Customers are fetched once from the server through clsResult and kept in a static list that
 * later calls return unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyCustomers
    {
        public class Item
        {
            public int AccID { get; set; }
            public string OrgTaxID { get; set; }
            public string OrgNameJ { get; set; }
            public string CardID { get; set; }
        }
        private static List<MyCustomers.Item> _Customers;
        public static List<MyCustomers.Item> Instance()
        {
            if (_Customers == null)
            {
                // .Result blocks until the request finishes. On failure the message is thrown and
                // the cache stays null, so the next call tries again.
                var res = clsResult.Object(enUrlCommand.Customers).Result;
                if (!res.Successed) throw new Exception(res.Message);
                _Customers = JsonConvert.DeserializeObject<List<MyCustomers.Item>>(res.Items.ToString());
            }
            return _Customers;
        }
    }
}
