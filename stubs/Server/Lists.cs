// Part of the company server stand-in: document lists and views, waybills, price lists and goods
// search.
using System;
using System.Collections.Generic;
using System.Linq;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private static readonly Dictionary<int, string> DocTypeNames = new Dictionary<int, string>
        {
            [(int)enDocType.Sale] = "რეალიზაცია", [(int)enDocType.Order] = "შეკვეთა", [(int)enDocType.Return] = "დაბრუნება",
            [(int)enDocType.Payment] = "გადახდა", [114] = "საწყობიდან მიღება"
        };

        private void RegisterLists()
        {
            commands[enUrlCommand.DocList] = DocList;
            commands[enUrlCommand.DocView] = DocView;
            commands[enUrlCommand.Commit115] = Commit;
            commands[enUrlCommand.WayBills] = WayBills;
            commands[enUrlCommand.CloseWB] = r =>
            {
                var wb = Table("WayBills").FirstOrDefault(w => (string)w["ID"] == r.P && (string)w["TaxID"] == r.TaxID) ?? throw new RefusedException("ზედნადები ვერ მოიძებნა");
                wb["Closed"] = true;
                return new JArray();
            };
            commands[enUrlCommand.PriceList] = PriceList;
            commands[enUrlCommand.GoodsList] = r => Rows(Table("Goods").Where(g => ((string)g["BarCode"]).Contains(r.P) || ((string)g["GoodsName"]).Contains(r.P))
                .Select(g => new JObject { ["BarCode"] = g["BarCode"], ["Price"] = g["Price"], ["GoodsName"] = g["GoodsName"], ["UnitName"] = g["UnitName"] }));
        }

        /// <summary>Periods by the date: 0 today, 1 today and yesterday, 2 this month, 3 this year, 4 last month, 5 last year.</summary>
        private static bool InPeriod(DateTime date, int period)
        {
            DateTime today = DateTime.Today, lastMonth = today.AddMonths(-1);
            switch (period)
            {
                case 0: return date.Date == today;
                case 1: return date.Date >= today.AddDays(-1) && date.Date <= today;
                case 2: return date.Year == today.Year && date.Month == today.Month;
                case 3: return date.Year == today.Year;
                case 4: return date.Year == lastMonth.Year && date.Month == lastMonth.Month;
                case 5: return date.Year == today.Year - 1;
                default: return false;
            }
        }

        /// <summary>
        /// The organisation's sales, orders, returns and payments by type (0 all four; operators
        /// ask with 106 for their own sales), buy point (0 all) and period.
        /// </summary>
        private JArray DocList(Request r)
        {
            int type = r.Int("DocTypeID"), buyPointID = r.Int("BuyPointID"), period = r.Int("PeriodTypeID");
            var docs = Table("Documents").Where(d => (string)d["TaxID"] == r.TaxID && InPeriod((DateTime)d["FormDate"], period)
                && (int)d["DocTypeID"] <= (int)enDocType.Payment && (buyPointID == 0 || (int)d["BuyPointID"] == buyPointID)
                && (type == 106 ? (int)d["DocTypeID"] == (int)enDocType.Sale && (int)d["UserId"] == (int)r.User["UserId"] : type == 0 || (int)d["DocTypeID"] == type));
            int n = 0;
            return Rows(docs.Select(d =>
            {
                var b = Table("BuyPoints").FirstOrDefault(x => (int)x["BuyPointID"] == (int)d["BuyPointID"]);
                return new JObject
                {
                    ["N"] = ++n, ["DocID"] = d["DocID"], ["DocType"] = DocTypeNames[(int)d["DocTypeID"]], ["DocN"] = d["DocN"],
                    ["FormDate"] = ((DateTime)d["FormDate"]).ToString("dd.MM.yyyy"), ["FormTime"] = ((DateTime)d["FormDate"]).ToString("HH:mm"),
                    ["BCode"] = b?["BCode"] ?? "", ["BName"] = b?["BName"] ?? "", ["BAddress"] = b?["BAddress"] ?? "", ["Saldo"] = b?["Saldo"] ?? 0,
                    ["Amount"] = d["Amount"], ["Commited"] = d["Commited"], ["ForeColor"] = (bool)d["Commited"] ? "DarkGreen" : "DarkRed",
                    ["isMy"] = (int)d["UserId"] == (int)r.User["UserId"], ["BuyPointID"] = d["BuyPointID"]
                };
            }));
        }

        private JObject Document(Request r) => (JObject)Table("Documents").FirstOrDefault(d => (string)d["DocID"] == r.P && (string)d["TaxID"] == r.TaxID)
            ?? throw new RefusedException("დოკუმენტი ვერ მოიძებნა");

        /// <summary>One row per line with the header repeated; a payment is its header alone.</summary>
        private JArray DocView(Request r)
        {
            var d = Document(r);
            JObject Header() => new JObject
            {
                ["DocID"] = d["DocID"], ["DocTypeID"] = d["DocTypeID"], ["DocType"] = DocTypeNames[(int)d["DocTypeID"]], ["StockName"] = r.User["StockName"],
                ["DocNumber"] = d["DocN"], ["FormDate"] = ((DateTime)d["FormDate"]).ToString("dd.MM.yyyy HH:mm"), ["BuyPointID"] = d["BuyPointID"],
                ["PayTypeID"] = d["StatusA"] ?? 0, ["DocAmount"] = d["Amount"], ["Note"] = d["Note"] ?? "", ["Commited"] = d["Commited"]
            };
            if (!d["Lines"].Any()) return Row(Header());
            return Rows(d["Lines"].Select(l =>
            {
                var g = GoodsByAccID((int)l["GoodsAccID"]);
                var row = Header();
                row["GoodsAccID"] = g["GoodsAccID"]; row["BarCode"] = g["BarCode"]; row["GoodsName"] = g["GoodsName"]; row["UnitName"] = g["UnitName"];
                row["Quantity"] = l["Quantity"]; row["Price"] = l["Price"]; row["Amount"] = LineAmount(l);
                return row;
            }));
        }

        /// <summary>Confirms an uncommitted type-114 document (stock handed to the user).</summary>
        private JArray Commit(Request r)
        {
            var d = Document(r);
            if ((int)d["DocTypeID"] != 114 || (bool)d["Commited"]) throw new RefusedException("დოკუმენტის დამოწმება შეუძლებელია");
            d["Commited"] = true;
            return new JArray();
        }

        /// <summary>Open waybills: 0 today, 1 today and yesterday, 2 the last 10 days, 3 all open.</summary>
        private JArray WayBills(Request r)
        {
            int days = r.P == "0" ? 0 : r.P == "1" ? 1 : r.P == "2" ? 9 : int.MaxValue;
            return Rows(Table("WayBills").Where(w => (string)w["TaxID"] == r.TaxID && !(bool)w["Closed"]
                && (days == int.MaxValue || (DateTime)w["BEGIN_DATE"] >= DateTime.Today.AddDays(-days)))
                .Select(w => { var x = (JObject)w.DeepClone(); x["BEGIN_DATE"] = ((DateTime)w["BEGIN_DATE"]).ToString("dd.MM.yyyy"); return x; }));
        }

        /// <summary>
        /// The goods on sale at the prices of the buy point's price list (the goods' own price where the
        /// list has none, or no buy point is chosen).
        /// </summary>
        private JArray PriceList(Request r)
        {
            int list = r.P == "0" ? 0 : (int)BuyPoint(int.Parse(r.P))["PriceListID"];
            return Rows(Table("Goods").Where(g => g["Lists"].Values<int>().Contains(106)).Select(g => new JObject
            {
                ["GoodsID"] = g["GoodsID"], ["BarCode"] = g["BarCode"], ["GoodsName"] = g["GoodsName"], ["GroupName"] = g["GroupName"], ["UnitName"] = g["UnitName"],
                ["Price"] = Table("Prices").FirstOrDefault(p => (int)p["GoodsID"] == (int)g["GoodsID"] && (int)p["TypeID"] == list)?["Price"] ?? g["Price"],
                ["Currency"] = "₾", ["hasPhoto"] = g["Photo"].Type == JTokenType.String
            }));
        }
    }
}
