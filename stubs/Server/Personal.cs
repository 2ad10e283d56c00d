// Part of the company server stand-in: the user's stock and targets, contacts with transfers, and
// chat.
using System;
using System.Linq;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private void RegisterPersonal()
        {
            commands[enUrlCommand.MyBalances] = MyBalances;
            commands[enUrlCommand.Targets] = Targets;
            commands[enUrlCommand.Contacts] = r =>
            {
                if (r.P.Trim().Length < 3) throw new RefusedException("მიუთითეთ მინიმუმ 3 სიმბოლო");
                return Rows(r.Org(Data)["Contacts"].Where(c => new[] { "Code", "Name", "AddressP", "Phone", "Email" }.Any(f => ((string)c[f] ?? "").Contains(r.P)))
                    .Select(c => { var x = (JObject)c.DeepClone(); x.Remove("Persons"); x["Contacts"] = c["Persons"].Count(); return x; }));
            };
            commands[enUrlCommand.FindContact] = r =>
            {
                var contact = r.Org(Data)["Contacts"].FirstOrDefault(c => "@" + (string)c["ObjectID"] == r.P) ?? throw new RefusedException("კონტაქტი ვერ მოიძებნა");
                return Rows(contact["Persons"]);
            };
            commands[enUrlCommand.FinTrans] = r =>
            {
                decimal amount = r.Dec("Amount");
                if (amount <= 0) throw new RefusedException("თანხა არ არის მითითებული");
                ((JArray)Data["FinTrans"]).Add(new JObject
                {
                    ["TaxID"] = r.TaxID, ["UserId"] = r.User["UserId"], ["FormDate"] = r["FormDate"], ["Debit"] = r["Debit"], ["Credit"] = r["Credit"], ["Amount"] = amount, ["Note"] = r["Note"]
                });
                return new JArray();
            };
            commands[enUrlCommand.ChatMembers] = r => Rows(r.Org(Data)["ChatMembers"].Where(m => (int)m["UserId"] != (int)r.User["UserId"])
                .Select(m => new JObject { ["Id"] = "u" + m["UserId"], ["ChatId"] = m["UserId"], ["ChatName"] = m["Name"], ["Members"] = m["UserId"].ToString(), ["Avator"] = m["Avator"] }));
            commands[enUrlCommand.ChatMessages] = r =>
            {
                int me = (int)r.User["UserId"];
                return Rows(r.Org(Data)["ChatMessages"].Where(m => (int)m["FromId"] == me || (int)m["ToId"] == me).Select(m => new JObject
                {
                    ["ChatId"] = 0, ["ToId"] = m["ToId"], ["FromId"] = m["FromId"], ["SenderId"] = m["FromId"], ["MessageT"] = m["Text"], ["ItIsMy"] = (int)m["FromId"] == me
                }));
            };
        }

        /// <summary>The goods in the user's warehouse, each row carrying the user's money balance.</summary>
        private JArray MyBalances(Request r)
        {
            var stock = Table("Stocks").FirstOrDefault(s => (string)s["StockName"] == (string)r.User["StockName"]);
            if (stock == null) return new JArray();
            return Rows(((JObject)stock["Quantities"]).Properties().Select(q =>
            {
                var g = GoodsByAccID(int.Parse(q.Name));
                return new JObject
                {
                    ["BarCode"] = g["BarCode"], ["GoodsName"] = g["GoodsName"], ["UnitName"] = g["UnitName"], ["GroupName"] = g["GroupName"],
                    ["Quantity"] = q.Value, ["Price"] = g["Price"], ["Saldo"] = r.User["Saldo"] ?? 0
                };
            }));
        }

        /// <summary>
        /// Monthly targets by goods category: performed (MA) is this month's sales of the user in
        /// that category; the daily target (DT) spreads what is left over the days left.
        /// </summary>
        private JArray Targets(Request r)
        {
            DateTime today = DateTime.Today;
            int daysLeft = DateTime.DaysInMonth(today.Year, today.Month) - today.Day + 1;
            var sales = Table("Documents").Where(d => (string)d["TaxID"] == r.TaxID && (int)d["UserId"] == (int)r.User["UserId"] && (int)d["DocTypeID"] == (int)enDocType.Sale
                && ((DateTime)d["FormDate"]).Year == today.Year && ((DateTime)d["FormDate"]).Month == today.Month).SelectMany(d => d["Lines"]).ToList();
            return Rows(r.Org(Data)["Targets"].Where(t => (int)t["UserId"] == (int)r.User["UserId"]).Select(t =>
            {
                decimal target = (decimal)t["MT"];
                decimal done = sales.Where(l => (string)GoodsByAccID((int)l["GoodsAccID"])["CategoryName"] == (string)t["Category"]).Sum(LineAmount);
                return new JObject { ["Category"] = t["Category"], ["MT"] = target, ["MA"] = done, ["DT"] = Money(Math.Max(0, target - done) / daysLeft) };
            }));
        }
    }
}
