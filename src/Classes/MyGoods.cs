/*
 * DocEdit holds a document being edited: its goods lines, buy point, type, payment and notes, plus
 * a running total. Its Minimize, Delete and Destroy methods manage membership in the shared
 * Instance.MinimizedDocs list. MyGoods.Item is a goods line with two quantities, QuantityR and
 * Quantity. Most display strings and the line amount use QuantityR × Price. A QuantityR above zero
 * marks a line as selected, which drives its colour, underline and bold. Items come from JSON via
 * MyGoods.Instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using Xamarin.Forms;
using static LANTADEX.Classes.MyBuyPoints;

namespace LANTADEX.Classes
{
    public class DocEdit
    {
        public DocEdit(){ }
        public int DocID { get; set; }
        public List<MyGoods.Item> DocGoods { get; set; }
        public string Note { get; set; }        
        public enDocType DocTypeID { get; set; }
        public string Delivery { get; set; }
        public int PayTypeID { get; set; }
        public int ReturnReasonID { get; set; }
        public MyBuyPoints.Item BuyPoint { get; set; }        
        /// <summary>
        /// BuyPoint must be set before this is read, since its name starts the text.
        /// </summary>
        public string DocDescription { get => this.BuyPoint.BName + "   " + this.DocAmount; }
        public string DocAmount
        {
            get
            {
                // Sums each line's QuantityR × Price rounded to 2 places half away from zero, as
                // the document's total does; e.g. 6 × 1.40 gives "8.40 ₾". No goods list gives
                // empty text.
                if (this.DocGoods == null) return string.Empty;
                decimal sum = 0;
                foreach (MyGoods.Item x in this.DocGoods)
                {
                    sum += Math.Round(x.QuantityR * x.Price, 2, MidpointRounding.AwayFromZero);
                }
                return sum.ToString("N2") + " ₾";
            }
        }
        public bool Minimize()
        {
            // Removing first keeps the document in the list only once; minimizing it again moves
            // it to the end.
            this.Destroy();
            Instance.MinimizedDocs.Add(this);
            return true;
        }
        /// <summary>
        /// Removes the document from the minimized list if it is there; the result is true either
        /// way.
        /// </summary>
        public bool Delete()
        {
            if (Instance.MinimizedDocs.Contains(this))
            {
                Instance.MinimizedDocs.Remove(this);
            }
            return true;
        }
        public void Destroy()
        {
            // Same removal as Delete, without a result.
            if (Instance.MinimizedDocs.Contains(this)) Instance.MinimizedDocs.Remove(this);
        }
    }
    public class MyGoods
    {
        public class Item
        {
            public int GoodsID { get; set; }
            public int GoodsAccID { get; set; }
            public int GroupID { get; set; }
            public string BarCode { get; set; }
            public string GoodsName { get; set; }
            public string GroupName { get; set; }
            public string UnitName { get; set; }
            public decimal QuantityR { get; set; }
            public decimal Quantity { get; set; }
            public decimal Amount { get; set; }
            public decimal Price { get; set; }
            public string QuantityPriceString
            {
                get
                {
                    // No quantity gives empty text, and the price part is added only for a
                    // positive price. For example, Quantity 2.5, unit "kg" and Price 1.2 give "2.5
                    // kg x 1.20 ₾", with the price showing up to four decimals.
                    if (this.Quantity == decimal.Zero) return string.Empty;
                    string pri = string.Empty;
                    if (this.Price > decimal.Zero)
                    {
                        pri = $"x {this.Price.ToString("0.00##")} ₾";
                    }                    
                    return $"{this.Quantity.ToString("0.###")} {this.UnitName} {pri}";
                }                
            }
            public string QuantityRPriceString
            {
                get
                {
                    // Emptiness is judged on Quantity and Price, while the text shows QuantityR.
                    if (this.Quantity == decimal.Zero || this.Price == decimal.Zero) return string.Empty;
                    return $"{this.QuantityR.ToString("0.###")} {this.UnitName} x {this.Price.ToString("0.00##")} ₾";
                }
            }
            public string QuantityString
            {
                get
                {
                    return this.QuantityR == decimal.Zero ? "" : this.QuantityR.ToString("# ##0.###") + " " + this.UnitName + "   ";
                }
            }
            public string QuantityInString
            {
                get
                {
                    try
                    {
                        // Shows "QuantityR / Quantity unit" and drops the first part when
                        // QuantityR is zero. For example, 3 and 10 give "3 / 10 pcs", while 0 and
                        // 10 give "10 pcs", each followed by three spaces.
                        string x = this.QuantityR == decimal.Zero ? "" : this.QuantityR.ToString("0.###") + " / ";
                        x += this.Quantity.ToString("0.###") + " " + this.UnitName + "   ";
                        return x;
                    }
                    catch
                    {
                        return "wrong unit";
                    }
                }
            }
            public string PriceString
            {
                get
                {
                    return this.Price == decimal.Zero ? "" : this.Price.ToString("0.00####") + " ₾   ";
                }
            }
            public string AmountString
            {
                get
                {
                    // Rounds the line half away from zero, as DocEdit.DocAmount does, e.g. 3 ×
                    // 0.335 = 1.005 gives "1.01 ₾".
                    if (this.QuantityR == decimal.Zero || this.Price == decimal.Zero) return string.Empty;
                    return Math.Round(this.QuantityR * this.Price, 2, MidpointRounding.AwayFromZero).ToString("N2") + " ₾   ";
                }
            }
            public System.Drawing.Color TextColor
            {
                get
                {
                    // A new Label supplies the default text colour, used for unselected lines;
                    // selected lines are dark red.
                    var x = new Label();
                    System.Drawing.Color c = x.TextColor;
                    if (this.QuantityR > decimal.Zero) c = System.Drawing.Color.DarkRed;
                    return c;
                }
            }
            public TextDecorations Decoration { get => (this.Selected ? TextDecorations.Underline : TextDecorations.None); }
            public Xamarin.Forms.FontAttributes FontStyle { get => (this.Selected ? FontAttributes.Bold : FontAttributes.None); }
            public bool Selected { get => (this.QuantityR > decimal.Zero ? true : false); } 
            public MyGoods.Item Clone
            {
                get
                {
                    // Reading Clone also changes this item: a zero Amount is set to the unrounded
                    // QuantityR × Price, e.g. 3 × 0.335 sets 1.005, and the copy gets that value.
                    if (this.Amount == decimal.Zero) this.Amount = this.QuantityR * this.Price;

                    var x = new MyGoods.Item();
                    x.GoodsID = this.GoodsID;
                    x.GoodsAccID = this.GoodsAccID;
                    x.GroupID = this.GroupID;
                    x.BarCode = this.BarCode;
                    x.GoodsName = this.GoodsName;
                    x.GroupName = this.GroupName;
                    x.UnitName = this.UnitName;
                    x.QuantityR = this.QuantityR;
                    x.Quantity = this.Quantity;
                    x.Amount = this.Amount;
                    x.Price = this.Price;
                    return x;
                }
            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
    }
}
