using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    /// <summary>
    /// A table's order: the rows saved on the server and the rows added on the page (isNew).
    /// </summary>
    public class RestOrder
    {
        public int HeaderID { get; set; }
        /// <summary>Discount percent.</summary>
        public int Sale { get; set; }
        public List<Item> Rows { get; set; } = new List<Item>();
        private string note = string.Empty;

        public class Item
        {
            public int ItemID { get; set; }
            public int GoodsAccID { get; set; }
            /// <summary>
            /// A blank item is the column header row, so its texts are the column captions.
            /// </summary>
            public string GoodsName { get => _GoodsName; set { _GoodsName = value; } }
            private string _GoodsName = "საქონელი";
            public string CategoryName { get; set; }
            public string Note { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Amount { get; set; }
            public bool isNew { get; set; }
            private bool isBlank { get => this.GoodsAccID == 0; }
            public string QuantityString { get => this.isBlank ? "რაოდ." : this.Quantity.ToString("0.###"); }
            public string PriceString { get => this.isBlank ? "ფასი" : this.Price.ToString("N2"); }
            public string AmountString { get => this.isBlank ? "ჯამი" : this.Amount.ToString("N2"); }
            /// <summary>Text colour: red for a negative quantity.</summary>
            public Color isNegQuantity { get => this.Quantity < 0 ? Color.Red : Color.Default; }
            /// <summary>Font: bold for rows not yet saved.</summary>
            public FontAttributes isNewColor { get => this.isNew ? FontAttributes.Bold : FontAttributes.None; }
        }

        /// <summary>
        /// Loads the saved rows of the order from the server; a HeaderID of 0 has none.
        /// </summary>
        public void GetData(int headerID)
        {
            this.HeaderID = headerID;
            this.Rows = new List<Item>();
            if (headerID == 0) return;

            clsResult R = clsResult.Object(enUrlCommand.Order, headerID.ToString()).Result;
            if (!R.Successed) throw new Exception(R.Message);
            this.Rows = JsonConvert.DeserializeObject<List<Item>>(R.Items.ToString());
            if (this.Rows.Count == 0) return;
            this.Sale = Convert.ToInt32(R.Value("Sale"));
            this.note = R.Value("DocNote");
        }

        /// <summary>
        /// The rows as a new list, so a ListView given it redraws.
        /// </summary>
        public List<Item> Goods()
        {
            return new List<Item>(this.Rows);
        }

        private decimal RowsAmount()
        {
            return this.Rows.Sum(i => i.Amount);
        }

        /// <summary>
        /// Service fee: the selected hall's RESp percent of the rows' amount.
        /// </summary>
        public decimal RESp()
        {
            if (Instance.SelectedHall == null) return 0;
            return Math.Round(this.RowsAmount() * Instance.SelectedHall.RESp / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The Sale percent of the rows' amount.
        /// </summary>
        public decimal Discount()
        {
            return Math.Round(this.RowsAmount() * this.Sale / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// What the guest pays: rows + service fee - discount.
        /// </summary>
        public decimal Total()
        {
            return this.RowsAmount() + this.RESp() - this.Discount();
        }

        public string DocNote()
        {
            return this.note;
        }
    }
}
