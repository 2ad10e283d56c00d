/*
 * Document list rows are read from JSON and formatted for display: amount, document title and buy
 * point name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    class MyDocList
    {
        public class Item
        {
            public int N { get; set; }
            public int DocID { get; set; }
            public string DocType { get; set; }
            public string DocN { get; set; }
            public string FormDate { get; set; }
            public string BCode { get; set; }
            public string BName { get; set; }
            public string BAddress { get; set; }
            public decimal Amount { get; set; }
            public dynamic Saldo { get; set; }
            public string FormTime { get; set; }
            public string ForeColor { get; set; }
            public bool Commited { get; set; }
            public bool isMy { get; set; }
            public int BuyPointID { get; set; }
            public string AmountString 
            { 
                get 
                {
                    try {
                        // A zero amount shows as empty text; otherwise the amount is in N2, e.g.
                        // 1234.5 gives "1,234.50" in an English culture.
                        if (this.Amount == decimal.Zero) return string.Empty;
                        return this.Amount.ToString("N2");
                    }
                    catch {
                        return string.Empty;
                    }
                    
                } 
            }
            public string DocString { get
                {
                    // Dashes are ignored when deciding whether there is a number. For DocType
                    // "Invoice", DocN "---" shows "Invoice" and DocN "A-12" shows "Invoice: A-12".
                    if (this.DocN.Replace("-","").Length == 0) 
                    {
                        return this.DocType;
                    }
                    else {
                        return this.DocType + ": " + this.DocN;
                    }
                    
                } }
            /// <summary>
            /// The literal "&amp;nbsp" in BCode becomes a space before code and name are joined
            /// with three spaces.
            /// </summary>
            public string BNameString { get => $"{this.BCode.Replace("&nbsp"," ")}   {this.BName}"; }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
