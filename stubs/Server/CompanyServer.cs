// The company server stand-in: a small HTTP service on 127.0.0.1 that answers the app's commands
// (the iud numbers of LANTADEX.enUrlCommand) from the data in seed.json, kept in memory and
// changed by the requests, the way the company's server would. Answers are
// {"Successed":..,"Message":..,"Result":[rows]}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using LANTADEX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class CompanyServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<enUrlCommand, Func<Request, JArray>> commands = new Dictionary<enUrlCommand, Func<Request, JArray>>();
        private readonly object gate = new object();

        /// <summary>The data: the registry of organisations, the organisations with their users and forms, and the catalogue.</summary>
        public JObject Data { get; }
        public string Url { get; }

        /// <summary>Reset, requests wait unanswered, as on a slow network, until it is set again.</summary>
        public ManualResetEventSlim Open { get; } = new ManualResetEventSlim(true);

        /// <summary>The requests taken and not yet answered.</summary>
        public int Pending;

        public CompanyServer(string seedFile, int port)
        {
            Data = JObject.Parse(File.ReadAllText(seedFile));
            // Seed rows are dated relative to the day the server starts.
            foreach (var (table, field) in new[] { ("Documents", "FormDate"), ("WayBills", "BEGIN_DATE"), ("Counts", "FormDate") })
                foreach (JObject row in Table(table))
                {
                    row[field] = DateTime.Today.AddDays(-(int)row["DaysAgo"]).AddHours(9);
                    row.Remove("DaysAgo");
                }
            Url = $"http://127.0.0.1:{port}/v007/api.ashx";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            Register();
        }

        /// <summary>Starts the server with seed.json and the port of settings.json beside it, or the given port.</summary>
        public static CompanyServer Start(int? port = null)
        {
            string folder = AppContext.BaseDirectory;
            port = port ?? (int)JObject.Parse(File.ReadAllText(Path.Combine(folder, "settings.json")))["Port"];
            var server = new CompanyServer(Path.Combine(folder, "seed.json"), port.Value);
            server.listener.Start();
            server.StartPrinters();
            Task.Run(server.Listen);
            return server;
        }

        public static void Main()
        {
            using (var server = Start())
            {
                Console.WriteLine("Company server stand-in at " + server.Url + " (Enter stops it)");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
            StopPrinters();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            JObject answer;
            Interlocked.Increment(ref Pending);
            try
            {
                var request = new Request(context.Request);
                Open.Wait();
                lock (gate) answer = Dispatch(request);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                answer = Failure(ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            Interlocked.Decrement(ref Pending);
        }

        private JObject Dispatch(Request r)
        {
            if (!commands.TryGetValue(r.Command, out var command)) return Failure($"უცნობი ბრძანება: {r.Command}");
            if (r.Command != enUrlCommand.Login && r.Command != enUrlCommand.GetNameFromRs)
            {
                r.User = FindUser(r.TaxID, r.Imei);
                if (r.User == null) return Failure("ავტორიზაცია ვერ მოხერხდა");
            }
            try
            {
                return new JObject { ["Successed"] = true, ["Message"] = "", ["Result"] = command(r) };
            }
            catch (RefusedException ex)
            {
                return Failure(ex.Message);
            }
        }

        private static JObject Failure(string message) => new JObject { ["Successed"] = false, ["Message"] = message, ["Result"] = new JArray() };

        /// <summary>A request the server refuses, with the message the app shows.</summary>
        private sealed class RefusedException : Exception
        {
            public RefusedException(string message) : base(message) { }
        }

        public sealed class Request
        {
            public string TaxID, Imei, P;
            public enUrlCommand Command;
            public NameValueCollection Form;
            public JObject User;

            public Request(HttpListenerRequest http)
            {
                TaxID = http.QueryString["tax"] ?? "";
                Imei = http.QueryString["imei"] ?? "";
                P = http.QueryString["p"] ?? "";
                Command = (enUrlCommand)int.Parse(http.QueryString["iud"]);
                using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
                    Form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }

            public string this[string field] => Form[field] ?? "";
            public int Int(string field) => int.TryParse(this[field], out int v) ? v : 0;
            public decimal Dec(string field) => Number(this[field]);
            public JObject Org(JObject data) => (JObject)data["Orgs"].First(o => (string)o["TaxID"] == TaxID);
        }

        /// <summary>Numbers as the app writes them, with a dot or a comma.</summary>
        private static decimal Number(string text)
            => decimal.TryParse(text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal v) ? v : 0;

        /// <summary>Amounts round to 2 places half away from zero, as the app's own do.</summary>
        private static decimal Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

        /// <summary>A document or order line's amount: its quantity times its price.</summary>
        private static decimal LineAmount(JToken line) => Money((decimal)line["Quantity"] * (decimal)line["Price"]);

        private JObject FindUser(string taxID, string imei)
        {
            var org = Data["Orgs"].FirstOrDefault(o => (string)o["TaxID"] == taxID);
            return (JObject)org?["Users"].FirstOrDefault(u => (string)u["IMEI"] == imei);
        }

        private JArray Rows(IEnumerable<JToken> rows) => new JArray(rows.Select(x => x.DeepClone()));

        private JArray Row(JObject row) => new JArray(row);

        private JArray Table(string name) => (JArray)Data[name];
    }
}
