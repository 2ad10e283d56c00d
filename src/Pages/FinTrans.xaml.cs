/*
 * Collects a date, amount and note for a debit/credit pair fixed by the caller, checks that the
 * amount parses as a decimal, and sends the values as named string fields through clsResult.Object
 * with the FinTrans command. On failure it shows the returned message and stays on the page; on
 * success it shows a confirmation and pops itself off the navigation stack.
 */
namespace LANTADEX.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Plugin.FirebasePushNotification;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FinTrans : global::Xamarin.Forms.ContentPage
    {

        /// <summary>
        /// Debit and Credit keep the constructor's values unchanged and are sent with every save.
        /// </summary>
        string Debit;

        string Credit;

        public FinTrans(string debit, string credit, string creditName)
        {
            InitializeComponent();

            Debit = debit;
            Credit = credit;

            CreditName.Text = creditName;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus moves to Amount each time the page appears, so typing can start at once.
            Amount.Focus();
        }

        async void btnSave_Clicked(object sender, EventArgs e)
        {

            // This parse only validates; the raw Amount.Text is sent, not the parsed decimal.
            // Null, empty or non-numeric text lands in the catch.
            try
            {
                var AmountVal = decimal.Parse(Amount.Text);
            }
            catch
            {
                await Instance.Error($"მიუთითე ჩარიცხული თანხის ოდენობა");
                Amount.Focus();
                return;
            }

            Dictionary<string, string> list = new Dictionary<string, string>();
            // The fixed pattern gives a four-digit year and zero-padded month and day.
            list.Add("FormDate", FormDate.Date.ToString("yyyy-MM-dd"));
            list.Add("Debit", Debit);
            list.Add("Credit", Credit);
            // The amount is sent exactly as typed, e.g. "12.50" passes the check and goes out as
            // "12.50"; decimal.Parse uses the current culture, so which separators pass depends on
            // device settings.
            list.Add("Amount", Amount.Text);
            list.Add("Note", iNote.Text);

            var R = await clsResult.Object(enUrlCommand.FinTrans, string.Empty, list);

            // Returning here keeps the page open with its inputs intact for a retry.
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }

            await Instance.Show("ოპერაცია დასრულდა წარმატებით");
            await Navigation.PopAsync();

        }
    }
}
