// Part of the company server stand-in: stock counts.
using System;
using System.Collections.Generic;
using System.Linq;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private void RegisterCounts()
        {
            commands[enUrlCommand.InventarDoc] = r => Rows(Counts(r).Select(count => new JObject { ["Id"] = count["Id"], ["FormDate"] = count["FormDate"], ["Stock"] = count["Stock"], ["Note"] = count["Note"] }));
            commands[enUrlCommand.InventarItem] = CountItem;
            commands[enUrlCommand.InventarSave] = r =>
            {
                var count = Count(r);
                var goods = GoodsByAccID(r.Int("GoodsAccID"));
                var item = (JObject)count["Items"].FirstOrDefault(i => (int)i["GoodsAccID"] == (int)goods["GoodsAccID"]);
                if (item == null)
                {
                    item = new JObject { ["Id"] = Table("Counts").SelectMany(c => c["Items"]).Select(i => (int)i["Id"]).DefaultIfEmpty(0).Max() + 1, ["GoodsAccID"] = goods["GoodsAccID"] };
                    ((JArray)count["Items"]).Add(item);
                }
                item["Quantity"] = r.Dec("Quantity");
                item["Saldo"] = r.Dec("Saldo");
                item["Cost"] = r.Dec("Cost");
                item["UserName"] = r["UserName"];
                return Row(new JObject { ["Id"] = item["Id"] });
            };
        }

        /// <summary>The organisation's counts with the number p: one, or none for an unknown number.</summary>
        private IEnumerable<JObject> Counts(Request r) => Table("Counts").Cast<JObject>().Where(c => (string)c["Id"] == r.P && (string)c["TaxID"] == r.TaxID);

        private JObject Count(Request r) => Counts(r).FirstOrDefault()
            ?? throw new RefusedException($"აღწერის დოკუმენტი {r.P} ვერ მოიძებნა");

        /// <summary>
        /// The goods of a barcode in a count: its book quantity in the count's warehouse, what is
        /// counted so far and what one scan counts; an unknown barcode gives GoodsAccID 0.
        /// </summary>
        private JArray CountItem(Request r)
        {
            var count = Count(r);
            var g = Table("Goods").FirstOrDefault(x => (string)x["BarCode"] == r["BarCode"]);
            if (g == null) return Row(new JObject { ["Id"] = 0, ["BarCode"] = r["BarCode"], ["GoodsAccID"] = 0 });
            var item = count["Items"].FirstOrDefault(i => (int)i["GoodsAccID"] == (int)g["GoodsAccID"]);
            var stock = Table("Stocks").FirstOrDefault(s => (string)s["StockName"] == (string)count["Stock"]);
            return Row(new JObject
            {
                ["Id"] = item?["Id"] ?? 0, ["BarCode"] = g["BarCode"], ["GoodsAccID"] = g["GoodsAccID"], ["GoodsName"] = g["GoodsName"], ["GoodsNote"] = g["Note"],
                ["Unit"] = g["UnitName"], ["Saldo"] = stock?["Quantities"][(string)g["GoodsAccID"]] ?? 0, ["Quantity"] = item?["Quantity"] ?? 0,
                ["Cost"] = g["Price"], ["Edition"] = item?["UserName"] ?? "", ["ScanQ"] = g["ScanQ"] ?? 1
            });
        }
    }
}
