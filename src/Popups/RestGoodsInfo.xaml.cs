/*
 * Shows a quantity-entry popup whose result a caller can await as a bool. SetParams fills it from
 * the shared Instance.xTemp dictionary, and confirming writes the entered text back there under
 * "Quantity" before the awaited task gets true.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using static LANTADEX.App;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace LANTADEX.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RestGoodsInfo : PopupPage
	{
		readonly Action<bool> setResultAction;
		/// <summary>
		/// Static, so the step set by the latest popup applies to every instance.
		/// </summary>
		private static int Step = 1;

		public void CancelAttendanceClicked(object sender, System.EventArgs e)
		{
			setResultAction?.Invoke(false);
			Navigation.PopPopupAsync().ConfigureAwait(false);
		}
		public void ConfirmAttendanceClicked(object sender, System.EventArgs e)
		{
			// Whitespace-only input is rejected, but the stored value is the untrimmed text.
			if (string.IsNullOrEmpty(Quantity.Text.Trim()))
				return;

			// Clearing first leaves only Quantity for the caller to read back.
			Instance.xTemp.Clear();
			Instance.xTemp.Add("Quantity", Quantity.Text);

			setResultAction?.Invoke(true);
			Navigation.PopPopupAsync().ConfigureAwait(false);
		}
		public RestGoodsInfo(Action<bool> setResultAction)
		{
			InitializeComponent();
			this.setResultAction = setResultAction;
		}
		public static async Task<bool> Confirm(INavigation navigation)
		{
			var completionSource = new TaskCompletionSource<bool>();
			var popup = new RestGoodsInfo((bool didConfirm) =>
			{
				completionSource.TrySetResult(didConfirm);
			});

			SetParams(popup);

			await navigation.PushPopupAsync(popup);

			// Completes when either button invokes the callback.
			return await completionSource.Task;
		}

		private static void SetParams(RestGoodsInfo popup)
		{
			Instance.xTemp.TryGetValue("Caption", out string Caption);
			Instance.xTemp.TryGetValue("Quantity", out string Quantity);
			Instance.xTemp.TryGetValue("Step", out string st);
			popup.Caption.Text = Caption;
			popup.Quantity.Text = Quantity;

			// A missing entry gives 0 from Convert.ToInt32(null); non-numeric text falls back to
			// 1.
			try
			{
				Step = Convert.ToInt32(st);
			}
			catch
			{
				Step = 1;
			}
		}

		private void btnMinus_Clicked(object sender, EventArgs e)
		{
			// Empty or non-numeric text counts as 0; a fraction keeps its decimals.
			decimal.TryParse(Quantity.Text, out decimal Current);
			Current -= Step;
			// E.g. 0.5 with Step 1 gives -0.5, clamped to 0.
			if (Current < 0)
				Current = 0;

			Quantity.Text = Current.ToString();
		}

		private void btnPlus_Clicked(object sender, EventArgs e)
		{
			decimal.TryParse(Quantity.Text, out decimal Current);
			Quantity.Text = (Current + Step).ToString();
		}
	}
}
