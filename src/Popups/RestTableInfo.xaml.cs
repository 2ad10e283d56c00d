/*
 * Shows a popup with this device's host name, its addresses and three stored values, and lets the
 * caller await the user's choice. Confirm builds the page with a callback that completes a
 * TaskCompletionSource. The two button handlers pass true or false to that callback, then close
 * the popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Popups
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RestTableInfo : PopupPage
	{
		private readonly Action<bool> setResultAction;
		public void CancelAttendanceClicked(object sender, EventArgs e)
		{
			// The result is reported before the close starts, and the close is not awaited.
			setResultAction?.Invoke(false);
			Navigation.PopPopupAsync().ConfigureAwait(false);
		}

		public void ConfirmAttendanceClicked(object sender, EventArgs e)
		{
			setResultAction?.Invoke(true);
			Navigation.PopPopupAsync().ConfigureAwait(false);
		}
		public RestTableInfo (Action<bool> setResultAction)
		{
			InitializeComponent ();
			this.setResultAction = setResultAction;
		}

		public static async Task<bool> Confirm(INavigation navigation)
		{
			var completionSource = new TaskCompletionSource<bool>();
            var popup = new RestTableInfo(didConfirm =>
			{
				// TrySetResult keeps a second tap from throwing once a result is already set.
				completionSource.TrySetResult(didConfirm);
			});

            String MyIp = "";
            String myHost = Dns.GetHostName();
            foreach (System.Net.IPAddress address in Dns.GetHostAddresses(myHost))
            {
                // Each address is shown in IPv4 form, one per line.
                MyIp += address.MapToIPv4().ToString() + Environment.NewLine;
            }
            // Drops the newline after the last address. An empty list is left as it is.
            if (MyIp.Length > 2) MyIp = MyIp.Substring(0, MyIp.Length - Environment.NewLine.Length);

            string H = "";
            string T = "";
            string D = "";
            Instance.xTemp.TryGetValue("H", out H);
            Instance.xTemp.TryGetValue("T", out T);
            Instance.xTemp.TryGetValue("D", out D);

            popup.txtIP.Text = MyIp;
            popup.txtHost.Text = myHost;
            popup.txtHall.Text = H;
            popup.txtTable.Text = T;
            popup.txt_Doc.Text = D;

            await navigation.PushPopupAsync(popup);
			// Completes only when one of the two button handlers runs.
			return await completionSource.Task;
		}
	}
}
