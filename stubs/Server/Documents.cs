// Part of the company server stand-in: documents, payments, buy points and goods details.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private void RegisterDocuments()
        {
            commands[enUrlCommand.Document] = SaveDocument;
            commands[enUrlCommand.Payment] = Payment;
            commands[enUrlCommand.Customer] = NewCustomer;
            commands[enUrlCommand.BuyPointID] = BuyPointCard;
            commands[enUrlCommand.GoodsView] = GoodsDetails;
        }

        private JObject BuyPoint(int id) => (JObject)Table("BuyPoints").FirstOrDefault(b => (int)b["BuyPointID"] == id)
            ?? throw new RefusedException("სავაჭრო წერტილი ვერ მოიძებნა");

        private JObject GoodsByAccID(int id) => (JObject)Table("Goods").FirstOrDefault(g => (int)g["GoodsAccID"] == id)
            ?? throw new RefusedException($"საქონელი ვერ მოიძებნა: {id}");

        /// <summary>Gives a new document its ID and number, and keeps it.</summary>
        private JObject AddDocument(Request r, int type, int buyPointID)
        {
            var docs = Table("Documents");
            int id = docs.Select(d => (int)d["DocID"]).DefaultIfEmpty(0).Max() + 1;
            var doc = new JObject
            {
                ["DocID"] = id, ["DocN"] = id.ToString("000000"), ["TaxID"] = r.TaxID, ["UserId"] = r.User["UserId"],
                ["DocTypeID"] = type, ["BuyPointID"] = buyPointID, ["FormDate"] = DateTime.Now, ["Commited"] = false, ["Lines"] = new JArray()
            };
            docs.Add(doc);
            return doc;
        }

        /// <summary>
        /// Stores a sale, order or return: DocID 0 creates it, the ID of a saved, uncommitted
        /// document replaces that one. A negative type is an operator's. Only sales stay
        /// uncommitted (editable); orders and returns are committed when saved.
        /// </summary>
        private JArray SaveDocument(Request r)
        {
            int type = r.Int("DocTypeID");
            int buyPointID = r.Int("BuyPointID");
            BuyPoint(buyPointID);
            var lines = new JArray(Regex.Matches(r["Goods"], @"\{\{i\}\}\{\{G\}\}(.*?)\{\{/G\}\}\{\{Q\}\}(.*?)\{\{/Q\}\}\{\{P\}\}(.*?)\{\{/P\}\}\{\{/i\}\}")
                .Select(m => new JObject { ["GoodsAccID"] = GoodsByAccID(int.Parse(m.Groups[1].Value))["GoodsAccID"], ["Quantity"] = Number(m.Groups[2].Value), ["Price"] = Number(m.Groups[3].Value) }));
            if (lines.Count == 0) throw new RefusedException("დოკუმენტს საქონელი არ აქვს");

            JObject doc;
            int docID = r.Int("DocID");
            if (docID == 0) doc = AddDocument(r, Math.Abs(type), buyPointID);
            else
            {
                doc = (JObject)Table("Documents").FirstOrDefault(d => (int)d["DocID"] == docID && (string)d["TaxID"] == r.TaxID)
                    ?? throw new RefusedException("დოკუმენტი ვერ მოიძებნა");
                if ((bool)doc["Commited"]) throw new RefusedException("დოკუმენტი დადასტურებულია და ვეღარ შეიცვლება");
                doc["DocTypeID"] = Math.Abs(type);
                doc["BuyPointID"] = buyPointID;
            }
            doc["Operator"] = type < 0;
            doc["Commited"] = Math.Abs(type) != 1;
            doc["Lines"] = lines;
            doc["Amount"] = lines.Sum(LineAmount);
            doc["StatusA"] = r.Int("StatusA");
            doc["ListB"] = r.Int("ListB");
            doc["FormDateB"] = r["FormDateB"];
            doc["Note"] = r["Note"];
            doc["Payed"] = r.Dec("Payed");
            return Row(new JObject { ["DocID"] = doc["DocID"], ["DocN"] = doc["DocN"] });
        }

        /// <summary>Records a payment for the buy point, committed, and lowers its balance.</summary>
        private JArray Payment(Request r)
        {
            var buyPoint = BuyPoint(r.Int("BuyPointID"));
            decimal amount = r.Dec("Amount");
            if (amount <= 0) throw new RefusedException("თანხა არ არის მითითებული");
            var doc = AddDocument(r, (int)enDocType.Payment, (int)buyPoint["BuyPointID"]);
            doc["Amount"] = amount;
            doc["Commited"] = true;
            buyPoint["Saldo"] = (decimal)buyPoint["Saldo"] - amount;
            return Row(new JObject { ["DocID"] = doc["DocID"], ["DocN"] = doc["DocN"] });
        }

        /// <summary>A new customer becomes a new buy point.</summary>
        private JArray NewCustomer(Request r)
        {
            if (string.IsNullOrWhiteSpace(r["TaxID"]) || string.IsNullOrWhiteSpace(r["Name"])) throw new RefusedException("საიდენტიფიკაციო N და დასახელება აუცილებელია");
            var points = Table("BuyPoints");
            int id = points.Max(b => (int)b["BuyPointID"]) + 1;
            var point = new JObject
            {
                ["BuyPointID"] = id, ["BCode"] = "B" + id.ToString("000"), ["BName"] = r["Name"], ["BAddress"] = r["Address"], ["PriceListID"] = 0,
                ["Saldo"] = 0m, ["Limit"] = 0m, ["Assets"] = "", ["Phone"] = r["Mobile"], ["WebSite"] = "", ["Category"] = "", ["VisitDays"] = "",
                ["OrgTaxID"] = r["TaxID"], ["OrgNameL"] = r["Name"], ["Director"] = "", ["VatValue"] = bool.Parse(r["Vat"]) ? "დღგ-ის გადამხდელი" : "არ არის დღგ-ის გადამხდელი",
                ["ConsDays"] = 0, ["Photo"] = "", ["Note"] = r["Note"]
            };
            points.Add(point);
            return Row(new JObject { ["BuyPointID"] = id, ["BuyPointCode"] = point["BCode"], ["BuyPointName"] = point["BName"], ["BuyPointAddress"] = point["BAddress"] });
        }

        private JArray BuyPointCard(Request r)
        {
            var b = BuyPoint(int.Parse(r.P));
            var priceList = Table("PriceLists").FirstOrDefault(p => (int)p["ID"] == (int)b["PriceListID"]);
            return Row(new JObject
            {
                ["BuyPointID"] = b["BuyPointID"], ["OrgTaxID"] = b["OrgTaxID"], ["OrgNameL"] = b["OrgNameL"], ["Director"] = b["Director"], ["VatValue"] = b["VatValue"],
                ["BuyPointCode"] = b["BCode"], ["BuyPointName"] = b["BName"], ["BuyPointAddress"] = b["BAddress"], ["PriceList"] = priceList?["Name"] ?? "",
                ["ConsDays"] = b["ConsDays"], ["CreditLimit"] = ((decimal)b["Limit"]).ToString(CultureInfo.InvariantCulture), ["Phone"] = b["Phone"], ["Assets"] = b["Assets"],
                ["Photo"] = b["Photo"], ["WebSite"] = b["WebSite"]
            });
        }

        /// <summary>p = a barcode: one row per warehouse that holds the goods; p = "~" + a barcode: its photo.</summary>
        private JArray GoodsDetails(Request r)
        {
            bool photoOnly = r.P.StartsWith("~");
            string barCode = photoOnly ? r.P.Substring(1) : r.P;
            var g = Table("Goods").FirstOrDefault(x => (string)x["BarCode"] == barCode) ?? throw new RefusedException($"შტრიხკოდით {barCode} საქონელი ვერ მოიძებნა");
            if (photoOnly) return Row(new JObject { ["BarCode"] = barCode, ["Photo"] = g["Photo"] });
            return Rows(Table("Stocks").Select(s => new JObject
            {
                ["GoodsID"] = g["GoodsID"], ["GoodsCode"] = g["GoodsCode"], ["GoodsName"] = g["GoodsName"], ["ShortName"] = g["ShortName"], ["UnitName"] = g["UnitName"],
                ["BrandName"] = g["BrandName"], ["GroupName"] = g["GroupName"], ["CategoryName"] = g["CategoryName"], ["BarCode"] = g["BarCode"], ["Note"] = g["Note"],
                ["WebLink"] = g["WebLink"], ["Photo"] = g["Photo"], ["VatValue"] = g["VatValue"], ["Price"] = g["Price"],
                ["Quantity"] = s["Quantities"][(string)g["GoodsAccID"]] ?? 0, ["StockName"] = s["StockName"], ["StockAddress"] = s["StockAddress"]
            }));
        }
    }
}
