/*
 * Goods details are built from JSON holding one or more rows. The constructor keeps all rows in
 * List and copies the descriptive fields of the first row onto itself. Quantity, StockName and
 * StockAddress are not copied, so they are read from the List rows.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTADEX.Classes
{
    public class MyGoodsView
    {
        public List<MyGoodsView> List = null;
        public MyGoodsView(dynamic json)
        {            
            // A null argument leaves List null, and a null or empty result stops before copying,
            // so all fields keep their defaults.
            if (json == null) return;
            // Json.NET builds each element through this same constructor, because the type has no
            // parameterless one. With no "json" property the argument is null, so the element
            // returns at once and is filled by the setters.
            List = JsonConvert.DeserializeObject<List<MyGoodsView>>(json.ToString());
            if (List == null) return;
            if(List.Count == 0) return;
            this.GoodsID = List[0].GoodsID;
            this.GoodsCode = List[0].GoodsCode;
            this.GoodsName = List[0].GoodsName;
            this.ShortName = List[0].ShortName;
            this.BrandName = List[0].BrandName;
            this.GroupName = List[0].GroupName;
            this.UnitName = List[0].UnitName;
            this.CategoryName = List[0].CategoryName;
            this.BarCode = List[0].BarCode;
            this.Note = List[0].Note;
            this.WebLink = List[0].WebLink;
            this.Photo = List[0].Photo;
            this.VatValue = List[0].VatValue;
            this.Price = List[0].Price;
        }        
        public int GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string ShortName { get; set; }        
        public string UnitName { get; set; }
        public string BrandName { get; set; }
        public string GroupName { get; set; }
        public string CategoryName { get; set; }        
        public string BarCode { get; set; }
        public string Note { get; set; }        
        public string WebLink { get; set; }
        public Byte[] Photo { get; set; }
        public string VatValue { get; set; }
        public Decimal Price { get; set; }
        public Decimal Quantity { get; set; }
        public string StockName { get; set; }
        public string StockAddress { get; set; }
        public string QuantityString
        {
            get
            {
                // A zero quantity gives empty text; otherwise it shows the quantity with up to
                // three decimals, the unit and three spaces.
                return this.Quantity == decimal.Zero ? "" : this.Quantity.ToString("# ##0.###") + " " + this.UnitName + "   ";
            }
        }
        public string PriceString
        {
            get
            {
                return this.Price == decimal.Zero ? "" : this.Price.ToString("0.00####") + " ₾   ";
            }
        }
    }
}
