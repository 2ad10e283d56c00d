// Part of the company server stand-in: restaurant halls, menus, tables and orders. It also stands
// in for the network receipt printers that the halls name in their printer settings: each
// "address,port" on this machine gets a raw TCP listener that keeps what it receives, in Printed
// and appended to printer-<port>.txt in the temporary folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using LANTADEX;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer
    {
        private readonly List<TcpListener> printers = new List<TcpListener>();

        /// <summary>What the receipt printers received, one entry a print job.</summary>
        public List<string> Printed { get; } = new List<string>();

        private void RegisterRestaurant()
        {
            commands[enUrlCommand.Halls] = r => Rows(r.Org(Data)["Halls"]);
            commands[enUrlCommand.Menu] = r =>
            {
                var menu = Table("Menus").FirstOrDefault(m => (string)m["ID"] == r.P) ?? throw new RefusedException("მენიუ ვერ მოიძებნა");
                return Rows(menu["Items"].Select(i =>
                {
                    var g = GoodsByAccID((int)i["GoodsAccID"]);
                    return new JObject
                    {
                        ["GoodsAccID"] = g["GoodsAccID"], ["BarCode"] = g["BarCode"], ["GoodsName"] = g["GoodsName"], ["CategoryName"] = g["CategoryName"],
                        ["GroupName"] = g["GroupName"], ["UnitName"] = g["UnitName"], ["Price"] = i["Price"], ["hasIcon"] = g["Photo"].Type == JTokenType.String
                    };
                }));
            };
            commands[enUrlCommand.Tables] = r => Rows(Table("Tables").Where(t => (string)t["HallID"] == r.P).Select(t =>
            {
                var order = OpenOrder((int)t["ID"]);
                var guest = order == null ? null : r.Org(Data)["Guests"].FirstOrDefault(c => (int)c["AccID"] == (int)order["AccountA"]);
                return new JObject
                {
                    ["ID"] = t["ID"], ["N"] = t["N"], ["Caption"] = t["Caption"], ["HeaderID"] = order?["HeaderID"] ?? 0, ["CustAccID"] = order?["AccountA"] ?? 0,
                    ["Customer"] = guest?["OrgNameJ"] ?? "", ["UserName"] = order == null ? "" : Waiter(r, (int)order["UserId"]), ["Amount"] = order?["Amount"] ?? 0
                };
            }));
            commands[enUrlCommand.Order] = r =>
            {
                var order = Order(r.P);
                return Rows(order["Rows"].Select(row =>
                {
                    var g = GoodsByAccID((int)row["GoodsAccID"]);
                    var x = (JObject)row.DeepClone();
                    x["GoodsName"] = g["GoodsName"]; x["CategoryName"] = g["CategoryName"];
                    x["Amount"] = LineAmount(row);
                    x["Sale"] = order["Sale"]; x["DocNote"] = order["Note"];
                    return x;
                }));
            };
            commands[enUrlCommand.SaveOrder] = SaveOrder;
            commands[enUrlCommand.CloseOrder] = r =>
            {
                var order = Order(r.P);
                order["Closed"] = true;
                order["PayType"] = r.Int("PayType");
                return new JArray();
            };
            commands[enUrlCommand.CancelOrder] = r =>
            {
                Order(r.P)["Cancelled"] = true;
                return new JArray();
            };
            commands[enUrlCommand.MoveToTable] = MoveToTable;
            commands[enUrlCommand.OrderPrint] = r =>
            {
                var order = Order(r.P);
                order["Printed"] = (int)(order["Printed"] ?? 0) + 1;
                return new JArray();
            };
            commands[enUrlCommand.Customers] = r => Rows(r.Org(Data)["Guests"]);
        }

        private JObject OpenOrder(int tableID) => (JObject)Table("Orders").FirstOrDefault(o => (int)o["TableID"] == tableID && !(bool)o["Closed"] && !(bool)o["Cancelled"]);

        private JObject Order(string headerID) => (JObject)Table("Orders").FirstOrDefault(o => (string)o["HeaderID"] == headerID && !(bool)o["Closed"] && !(bool)o["Cancelled"])
            ?? throw new RefusedException("შეკვეთა ვერ მოიძებნა");

        private string Waiter(Request r, int userID) => (string)r.Org(Data)["Users"].FirstOrDefault(u => (int)u["UserId"] == userID)?["ManagerName"] ?? "";

        /// <summary>
        /// HeaderID 0 opens an order on the table; the new rows are appended, the guest, discount,
        /// fee and amount kept, and a new TableID moves the order.
        /// </summary>
        private JArray SaveOrder(Request r)
        {
            var table = Table("Tables").FirstOrDefault(t => (int)t["ID"] == r.Int("TableID")) ?? throw new RefusedException("მაგიდა ვერ მოიძებნა");
            JObject order;
            if (r.Int("HeaderID") == 0)
            {
                if (OpenOrder((int)table["ID"]) != null) throw new RefusedException("მაგიდა დაკავებულია");
                int id = Table("Orders").Select(o => (int)o["HeaderID"]).DefaultIfEmpty(0).Max() + 1;
                order = new JObject { ["HeaderID"] = id, ["TaxID"] = r.TaxID, ["UserId"] = r.User["UserId"], ["TableID"] = table["ID"], ["Closed"] = false, ["Cancelled"] = false, ["Note"] = r["Note"], ["Rows"] = new JArray() };
                Table("Orders").Add(order);
            }
            else order = Order(r["HeaderID"]);
            var rows = (JArray)order["Rows"];
            int itemID = Table("Orders").SelectMany(o => o["Rows"]).Select(x => (int)x["ItemID"]).DefaultIfEmpty(0).Max();
            foreach (Match m in Regex.Matches(r["Goods"], @"\{\{I\}\}\{\{G\}\}(.*?)\{\{/G\}\}\{\{Q\}\}(.*?)\{\{/Q\}\}\{\{M\}\}(.*?)\{\{/M\}\}\{\{P\}\}(.*?)\{\{/P\}\}\{\{U\}\}(.*?)\{\{/U\}\}\{\{N\}\}(.*?)\{\{/N\}\}\{\{/I\}\}"))
                rows.Add(new JObject { ["ItemID"] = ++itemID, ["GoodsAccID"] = GoodsByAccID(int.Parse(m.Groups[1].Value))["GoodsAccID"], ["Quantity"] = Number(m.Groups[2].Value), ["Price"] = Number(m.Groups[4].Value), ["Note"] = m.Groups[6].Value });
            if (rows.Count == 0) throw new RefusedException("შეკვეთა ცარიელია");
            if (r.Int("TableID") != (int)order["TableID"] && OpenOrder(r.Int("TableID")) != null) throw new RefusedException("მაგიდა დაკავებულია");
            order["TableID"] = table["ID"];
            order["AccountA"] = r.Int("AccountA");
            order["Sale"] = r.Int("Sale");
            order["RESpAmount"] = r.Dec("RESpAmount");
            order["Amount"] = r.Dec("Amount");
            return Row(new JObject { ["HeaderID"] = order["HeaderID"] });
        }

        /// <summary>Moves the row ItemID to the open order of the table p; both orders' amounts are counted again.</summary>
        private JArray MoveToTable(Request r)
        {
            var target = OpenOrder(int.Parse(r.P)) ?? throw new RefusedException("მაგიდაზე ღია შეკვეთა არ არის");
            var source = (JObject)Table("Orders").FirstOrDefault(o => !(bool)o["Closed"] && !(bool)o["Cancelled"] && o["Rows"].Any(x => (int)x["ItemID"] == r.Int("ItemID")))
                ?? throw new RefusedException("შეკვეთის ხაზი ვერ მოიძებნა");
            var row = source["Rows"].First(x => (int)x["ItemID"] == r.Int("ItemID"));
            row.Remove();
            ((JArray)target["Rows"]).Add(row);
            foreach (var order in new[] { source, target }) Recount(order);
            return new JArray();
        }

        /// <summary>The rows plus the hall's service fee, less the order's discount percent.</summary>
        private void Recount(JObject order)
        {
            var table = Table("Tables").First(t => (int)t["ID"] == (int)order["TableID"]);
            var hall = Data["Orgs"].SelectMany(o => o["Halls"]).First(h => (int)h["ID"] == (int)table["HallID"]);
            decimal rows = order["Rows"].Sum(LineAmount);
            decimal fee = Money(rows * (decimal)hall["RESp"] / 100);
            order["RESpAmount"] = fee;
            order["Amount"] = rows + fee - Money(rows * (int)order["Sale"] / 100);
        }

        /// <summary>Switches the receipt printers off: connections to them are refused.</summary>
        public void StopPrinters() => printers.ForEach(p => p.Stop());

        /// <summary>Starts a receipt printer for each printer on this machine that a hall names.</summary>
        private void StartPrinters()
        {
            var ports = Data["Orgs"].SelectMany(o => o["Halls"]).SelectMany(h => XElement.Parse((string)h["Printers"]).Elements())
                .Select(p => ((string)p.Element("Printer")).Split(',')).Where(a => a.Length == 2 && a[0] == "127.0.0.1").Select(a => int.Parse(a[1])).Distinct();
            foreach (int port in ports)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                printers.Add(listener);
                Task.Run(() => Print(listener, port));
            }
        }

        private async Task Print(TcpListener listener, int port)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var received = new MemoryStream())
                {
                    await client.GetStream().CopyToAsync(received);
                    string text = Encoding.UTF8.GetString(received.ToArray());
                    lock (Printed) Printed.Add(text);
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), $"printer-{port}.txt"), text);
                }
            }
        }
    }
}
