// Part of the company server stand-in: log-in and the lists the app loads with it.
using System;
using System.Linq;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private void Register()
        {
            commands[enUrlCommand.Login] = LogIn;
            commands[enUrlCommand.GetNameFromRs] = r =>
            {
                var org = Table("Registry").FirstOrDefault(o => (string)o["TaxID"] == r.P);
                if (org == null) throw new RefusedException("საიდენტიფიკაციო ნომერი ვერ მოიძებნა");
                return Row(new JObject { ["Name"] = org["Name"], ["isPayer"] = org["isPayer"] });
            };
            commands[enUrlCommand.BuyPoints] = BuyPoints;
            // Quantity: the goods' stock in the user's own warehouse.
            commands[enUrlCommand.Goods] = r =>
            {
                var stock = Table("Stocks").FirstOrDefault(s => (string)s["StockName"] == (string)r.User["StockName"]);
                return Rows(Table("Goods").Where(g => g["Lists"].Values<string>().Contains(r.P))
                    .Select(g => new JObject { ["GoodsID"] = g["GoodsID"], ["GoodsAccID"] = g["GoodsAccID"], ["GroupID"] = g["GroupID"], ["BarCode"] = g["BarCode"], ["GoodsName"] = g["GoodsName"], ["GroupName"] = g["GroupName"], ["UnitName"] = g["UnitName"], ["Price"] = g["Price"], ["Quantity"] = stock?["Quantities"][(string)g["GoodsAccID"]] ?? 0 }));
            };
            commands[enUrlCommand.Price] = r => Rows(Table("Prices"));
            commands[enUrlCommand.CustomForm] = CustomForm;
            RegisterDocuments();
            RegisterLists();
            RegisterPersonal();
            RegisterRestaurant();
            RegisterCounts();
        }

        private JArray LogIn(Request r)
        {
            var user = FindUser(r.TaxID, r.Imei);
            if (user == null) throw new RefusedException($"მომხმარებელი ვერ მოიძებნა: {r.TaxID} / {r.Imei}");
            var org = r.Org(Data);
            var row = (JObject)user.DeepClone();
            row.Remove("IMEI");
            row["OrgName"] = org["OrgName"];
            row["OrgAddress"] = org["OrgAddress"];
            row["OrgTaxID"] = org["TaxID"];
            return Row(row);
        }

        /// <summary>Buy points; VisitDay when today is one of its visit days, Visited when a document was saved for it today.</summary>
        private JArray BuyPoints(Request r)
        {
            string today = ((int)DateTime.Today.DayOfWeek).ToString();
            return Rows(Table("BuyPoints").Select(b =>
            {
                var row = (JObject)b.DeepClone();
                row["VisitDay"] = ((string)b["VisitDays"] ?? "").Split(',').Contains(today);
                row["Visited"] = Table("Documents").Any(d => (int)d["BuyPointID"] == (int)b["BuyPointID"] && (DateTime)d["FormDate"] >= DateTime.Today);
                return row;
            }));
        }

        /// <summary>Without p: the user's organisation's forms; with a form's ID: its HTML in Stack.</summary>
        private JArray CustomForm(Request r)
        {
            var forms = r.Org(Data)["Forms"];
            if (string.IsNullOrEmpty(r.P)) return Rows(forms.Select(f => { var x = (JObject)f.DeepClone(); x.Remove("Html"); return x; }));
            var form = forms.FirstOrDefault(f => (string)f["ID"] == r.P);
            if (form == null || string.IsNullOrEmpty((string)form["Html"])) throw new RefusedException("ფორმა ვერ მოიძებნა");
            return Row(new JObject { ["Stack"] = form["Html"] });
        }
    }
}
