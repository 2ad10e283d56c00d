/*
 * Balance rows are built from a dynamic JSON value. Instance serializes that value back to text
 * and reads it as a list of Item. Each Item adds display strings: amounts in N2 with the lari
 * sign. Amount is computed as Quantity × Price rather than read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyBalance
    {
        public class Item
        {
            public string BarCode { get; set; }
            public string GoodsName { get; set; }
            public string UnitName { get; set; }
            public string GroupName { get; set; }
            public Decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Saldo { get; set; }
            public string SaldoString { get => this.Saldo.ToString("N2") + " ₾"; }
            public decimal Amount { get => this.Quantity * this.Price; }
            public string AmountString { get => this.Amount.ToString("N2") + " ₾"; }
            /// <summary>
            /// Unit names longer than five characters are cut to their first three, e.g. "kilogram"
            /// shows as "kil"; names of five or fewer stay whole.
            /// </summary>
            public string PriceQuantity
            {
                get =>
                this.Quantity.ToString("# ##0.###") + " " + (this.UnitName.Length > 5 ? this.UnitName.Substring(0, 3) : this.UnitName) + " x " + this.Price.ToString("N2");
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
