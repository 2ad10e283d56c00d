/*
 * Buy points are read from JSON into Item lists, and each Item exposes formatted text and styles
 * for display. SetVisited marks a point as visited in the shared list
 * LANTADEX.Instance.xBuyPoints, matched by BuyPointID. A caller can therefore pass any Item with
 * the right ID, not only the list's own object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Classes
{
    public class MyBuyPoints
    {
        public class Item
        {
            public int BuyPointID { get; set; }
            public string BCode { get => _BCode; set { _BCode = value; } }
            /// <summary>
            /// A new Item shows this fixed prompt text until a BCode is assigned, for example by
            /// deserialization.
            /// </summary>
            private string _BCode = "აირჩიეთ სავაჭრო წერტილი";
            public string BName { get; set; }
            public string BAddress { get; set; }
            public int PriceListID { get; set; }
            public decimal Saldo { get; set; }
            public decimal Limit { get; set; }
            public string Assets { get; set; }
            public string Phone { get; set; }
            public string WebSite { get; set; }
            public bool VisitDay { get; set; }
            public bool Visited { get; set; }
            public string Category { get; set; }
            public string LimitColor { get => "Red"; }
            public string LimitString
            {
                get
                {
                    // Zero limits and zero balances show as empty text rather than "0.00".
                    if (this.Limit == decimal.Zero) return string.Empty;
                    return this.Limit.ToString("N2");
                }
            }
            public string SaldoString
            {
                get
                {
                    if (this.Saldo == decimal.Zero) return string.Empty;
                    return this.Saldo.ToString("N2");
                }
            }
            public string BCodeName { get => $"{this.BCode}   {this.BName}"; }
            public TextDecorations VisitedDec
            {
                get
                {
                    // Visited points are drawn struck through.
                    if (this.Visited) return TextDecorations.Strikethrough;
                    return TextDecorations.None;
                }

            }
        }
        public static List<Item> Instance(dynamic json)
        {
            return JsonConvert.DeserializeObject<List<Item>>(json.ToString());
        }
        public static void SetVisited(MyBuyPoints.Item buyPoint)
        {
            if (buyPoint == null) return;
            // A point already marked visited needs no search, and a missing shared list leaves
            // nothing to mark.
            if (buyPoint.Visited) return;
            if (LANTADEX.Instance.xBuyPoints == null) return;
            foreach (MyBuyPoints.Item x in LANTADEX.Instance.xBuyPoints)
            {
                // Only the first entry with the same ID is set; the argument itself changes only
                // if it is that entry.
                if (x.BuyPointID == buyPoint.BuyPointID)
                {
                    x.Visited = true;
                    break;
                }
            }
        }
    }
}
