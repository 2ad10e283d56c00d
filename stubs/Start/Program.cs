// The start: runs the company server stand-in, then the app in the phone stand-in, with the
// server's address saved as the app's own setting UserServiceUrl and the seed users' IMEI 304 as
// the phone's IMEI setting, and prints the page that opens.
using System;
using System.Collections.Generic;
using Phone;
using Server;
using Xamarin.Forms;

using (var server = CompanyServer.Start())
{
    Console.WriteLine("Company server stand-in: " + server.Url);
    var phone = PhoneHost.Start(() => new LANTADEX.App(), new Dictionary<string, object> { ["UserServiceUrl"] = server.Url, ["IMEI"] = "304" });
    Page page = phone.CurrentPage;
    Console.WriteLine($"The app opens {page.GetType().Name}" + phone.Run(() => page is LANTADEX.Pages.Login login ? $": server {login.FindByName<Label>("linkServiceUrl").Text}, tax ID {login.FindByName<Entry>("TaxID").Text}, organisation {login.FindByName<Label>("OrgName").Text}" : ""));
}
