/*
 * Reads documents back from the server. RootDocument wraps a reply with Error, Message and a
 * DocumentElement whose sp_0762 member holds the saved document's DocID and DocN as text.
 * ObjDocItem is a serializable line of GoodsAccID, quantity and price. MyDocView reads a flattened
 * document in which every row repeats the header. It takes header values from the first row and
 * turns all rows into MyGoods.Item lines.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class RootDocument
    {
        public string Error { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Any Error value, even empty text, counts as an error; only null means success.
        /// </summary>
        public bool withError()
        {
            bool x = true;
            if (this.Error == null) x = false;
            return x;
        }
        public DocDocument DocumentElement { get; set; }
    }
    public class DocDocument
    {
        public ObjDocument sp_0762 { get; set; }
    }
    public class ObjDocument
    {
        /// <summary>
        /// Both fields start as empty text, which stays if the reply omits them.
        /// </summary>
        public string DocID = string.Empty;
        public string DocN = string.Empty;
    }
    [Serializable()]
    public class ObjDocItem
    {
        public int GoodsAccID = 0;
        public decimal Quantity = 0;
        public decimal Price = 0;

    }
    public class MyDocView
    {
        private List<Item> Rows = null;
        public MyDocView(dynamic json)
        {
            Rows = JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
        public List<MyGoods.Item> Items
        {
            get
            {
                // A new list is built on every read. Quantity is copied into both Quantity and
                // QuantityR, so each line with a positive quantity starts selected.
                var x = new List<MyGoods.Item>();
                foreach (Item m in this.Rows)
                {
                    var y = new MyGoods.Item();
                    y.GoodsAccID = m.GoodsAccID;
                    y.BarCode = m.BarCode;
                    y.GoodsName = m.GoodsName;
                    y.UnitName = m.UnitName;
                    y.Quantity = m.Quantity;
                    y.QuantityR = m.Quantity;
                    // For type 114, lines keep Price and Amount at zero, so MyGoods.Item's price
                    // and amount strings show empty.
                    if (this.DocTypeID != 114)
                    {
                        y.Price = m.Price;
                        y.Amount = m.Amount;
                    }
                    x.Add(y);
                }
                return x;
            }
        }
        /// <summary>
        /// Each header property reads Rows[0], so Rows needs at least one entry first.
        /// </summary>
        public int DocID { get => this.Rows[0].DocID; }
        public int DocTypeID { get => this.Rows[0].DocTypeID; }
        public string DocType { get => this.Rows[0].DocType; }
        public string StockName { get => this.Rows[0].StockName; }
        public string DocNumber { get => this.Rows[0].DocNumber; }
        public string FormDate { get => this.Rows[0].FormDate; }
        public int BuyPointID { get => this.Rows[0].BuyPointID; }
        public int PayTypeID { get => this.Rows[0].PayTypeID; }
        public decimal DocAmount { get => this.Rows[0].DocAmount; }
        public string Note { get => this.Rows[0].Note; }        
        public bool Commited { get => this.Rows[0].Commited; }
        
        private class Item
        {
            public int DocID { get; set; }
            public int DocTypeID { get; set; }
            public string DocType { get; set; }
            public string StockName { get; set; }
            public string DocNumber { get; set; }
            public string FormDate { get; set; }
            public int BuyPointID { get; set; }
            public int PayTypeID { get; set; }
            public decimal DocAmount { get; set; }
            public string Note { get; set; }            
            public bool Commited { get; set; }
            public int GoodsAccID { get; set; }
            public string BarCode { get; set; }
            public string GoodsName { get; set; }
            public string UnitName { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Amount { get; set; }
        }

    }
}
