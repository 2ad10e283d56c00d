/*
 * Shows a payment popup for the amount passed in through Instance.xTemp and lets the user pick a
 * payment type, returning true for a chosen type and false for cancel. Confirm builds the page,
 * loads the amount and flags from xTemp, pushes it, and waits on a task that the button handlers
 * complete. OnAppearing then shows only the pay-type buttons the user's account lists. A chosen
 * type is written back into xTemp under "P" for the caller to read.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Payments : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly Action<bool> setResultAction;
        private bool cashLess = false;
        private bool konsig = false;
        private decimal amount = 0;
        public Payments(Action<bool> setResultAction)
        {
            InitializeComponent();
            this.setResultAction = setResultAction;
        }
        public static async Task<bool> Confirm(INavigation navigation)
        {
            // The completion source turns the button callback into an awaitable result;
            // TrySetResult ignores any call after the first.
            var completionSource = new TaskCompletionSource<bool>();
            var popup = new Payments((didConfirm) => completionSource.TrySetResult(didConfirm));
            // The flags must be set before the push, because OnAppearing reads cashLess and konsig
            // when the page shows.
            SetParams(popup);
            await navigation.PushPopupAsync(popup);
            return await completionSource.Task;
        }
        private static void SetParams(Payments popup)
        {
            // Missing keys or values that fail to convert leave the defaults of 0 and false.
            Instance.xTemp.TryGetValue("A", out String StrAmount);
            Instance.xTemp.TryGetValue("C", out String StrCashless);
            Instance.xTemp.TryGetValue("K", out String StrKonsig);
            try { popup.amount = Convert.ToDecimal(StrAmount); } catch { }
            try { popup.konsig = Convert.ToBoolean(StrKonsig); } catch { }
            // A cashless value that fails to convert hides btnB; SetPayTypes shows it only for a
            // true value.
            try { popup.cashLess = Convert.ToBoolean(StrCashless); } catch (Exception) { popup.btnB.IsVisible = popup.cashLess; }
            // An amount of 1234.5 shows as 1,234.50 in a culture that groups with commas.
            popup.A1.Text = popup.amount.ToString("N2");
        }
        public void CancelAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(false);
            // Cancel reports false before closing, so the awaiting Confirm call returns false.
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }
        public void ConfirmAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(true);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }
        private void A2_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal PAmount = 0;
            // Empty or non-numeric text throws and counts as 0.
            try { PAmount = Convert.ToDecimal(A2.Text); }
            catch { PAmount = 0; }
            // With amount 50 and 60 typed, the remainder shows as -10.00.
            A3.Text = (amount - PAmount).ToString("N2");
            // Convert.ToBoolean is true for any nonzero decimal, so typing any amount disables the
            // non-cash buttons.
            if (btnB.IsVisible) btnB.IsEnabled = !Convert.ToBoolean(PAmount);
            if (btnU.IsVisible) btnU.IsEnabled = !Convert.ToBoolean(PAmount);
            if (btnK.IsVisible) btnK.IsEnabled = !Convert.ToBoolean(PAmount);
            // Cash can be committed only once the typed sum covers the full amount.
            btnC.IsEnabled = PAmount >= amount;
        }
        private void btnC_Clicked(object sender, EventArgs e)
        {
            CommitPayType(0);
        }
        private async void btnB_Clicked(object sender, EventArgs e)
        {
            var r = await Instance.Ask("თქვენ აირჩიეთ უნაღდო ანგარიშსწორეbა." + Environment.NewLine + "დავხუროთ მაგიდა?");
            if (!r) return;
            CommitPayType(1);
        }
        private async void btnU_Clicked(object sender, EventArgs e)
        {
            var r = await Instance.Ask("თქვენ აირჩიეთ ანგარიშსწორენა ხელშეკრულებით (გადმორიცხვით)." + Environment.NewLine + "დავხუროთ მაგიდა?");
            if (!r) return;
            CommitPayType(4);
        }
        private async void btnK_Clicked(object sender, EventArgs e)
        {
            var r = await Instance.Ask("თქვენ აირჩიეთ ანგარიშსწორენა კონსიგნაციით." + Environment.NewLine + "დავხუროთ მაგიდა?");
            if (!r) return;
            CommitPayType(2);
        }
        private void CommitPayType(int payType)
        {
            // xTemp is cleared first so only the chosen pay type is left for the caller.
            Instance.xTemp.Clear();
            Instance.xTemp.Add("P", $"{payType}");
            ConfirmAttendanceClicked(null, null);
        }
        private void SetPayTypes()
        {
            string PayTypes = Instance.User.PayTypes;
            // An entry such as <option value=0>Cash</option> becomes 0|Cash~, and splitting on ~
            // yields one item per option, each handed to DicItem.
            PayTypes = PayTypes.Replace("<option value=", "");
            PayTypes = PayTypes.Replace("</option>", "~");
            PayTypes = PayTypes.Replace(">", "|");
            var s = PayTypes.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in s)
            {
                DicItem d = new DicItem(item);
                if (d.ID == 0) btnC.IsVisible = true;
                if (d.ID == 1 & cashLess) btnB.IsVisible = true;
                if (d.ID == 4) btnU.IsVisible = true;
                // Non-cash and consignment appear only when the account allows pay type 1 or 2
                // and the caller passed a true "C" or "K" value.
                if (d.ID == 2 & konsig) btnK.IsVisible = true;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetPayTypes();
            // Focusing A2 lets the user type the paid sum at once.
            A2.Focus();
        }
    }
}
