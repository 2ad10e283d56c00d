/*
 * Modal page that collects customer details and saves them as a buy point. Save validates the
 * required fields, looks up the tax ID remotely to get the payer flag sent as Vat, posts the form,
 * stores the returned buy point in Instance.SelectedBuyPoint, raises Completed and closes the
 * page. Completing the tax ID entry fills Name and the payer label from the same lookup. Edits
 * made after construction make Cancel ask before closing.
 */
using System;
using LANTADEX.Classes;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static LANTADEX.Classes.MyBuyPoints;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Customer : ContentPage
    {
        /// <summary>
        /// Loaded turns true only after InitializeComponent, so text set while the page is built
        /// does not mark it as changed.
        /// </summary>
        public event EventHandler Completed; bool Loaded = false, Changed = false;
        public Customer()
        {
            InitializeComponent();Loaded = true;
        }
        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (!Validate()) return;
            // The lookup is repeated here, so Vat comes from the lookup result even if
            // TaxID_Completed never ran.
            clsResult Ro = clsResult.Object(enUrlCommand.GetNameFromRs,TaxID.Text).Result;
            if (!Ro.Successed) { await Instance.Error(Ro.Message); return; }
            // Only the first row is read, and its isPayer text is parsed as a boolean.
            System.Data.DataTable dt = Ro.Table;string rsName = dt.Rows[0]["Name"].ToString(); Boolean rsPayer = Convert.ToBoolean(dt.Rows[0]["isPayer"].ToString());
            Dictionary<string, string> list = new Dictionary<string, string>();
            list.Add("TaxID", TaxID.Text);
            list.Add("Name", Name.Text);
            list.Add("Address",Address.Text);
            list.Add("Mobile",Mobile.Text);
            list.Add("Note", Note.Text);
            list.Add("Vat", rsPayer.ToString());
            clsResult R= clsResult.Object(enUrlCommand.Customer,string.Empty, list).Result;
            if(!R.Successed) { await Instance.Error(R.Message); return; }
            Item b = new Item();
            b.BuyPointID = Convert.ToInt32(R.Value("BuyPointID"));
            b.BCode = R.Value("BuyPointCode");
            b.BName = R.Value("BuyPointName");
            b.BAddress = R.Value("BuyPointAddress");
            Instance.SelectedBuyPoint = b;
            // Subscribers run while the new buy point is set and before the page is popped.
            Completed.Invoke(sender, e);
            await Navigation.PopModalAsync();
        }
        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if(!Changed) {await Navigation.PopModalAsync();return; }
            bool answer = await Instance.Ask("ნამდვილად გინდათ შენახვის გარეშე დაასრულოთ დოკუმენტზე მუშაობა?");
            if (answer) await Navigation.PopModalAsync();            
            
        }
        void Editors_TextChanged(object sender, TextChangedEventArgs e)
        {if (Loaded) Changed = true;}
        bool Validate()
        {
            string d = string.Empty;
            // Each empty required field appends its own line to the message. Note is not checked,
            // so empty Name and Mobile give the header plus two lines and return false.
            if(string.IsNullOrEmpty(TaxID.Text)) d += Environment.NewLine + "საიდენტიფიკაციო N";
            if (string.IsNullOrEmpty(Name.Text)) d += Environment.NewLine + "დასახელება";
            if (string.IsNullOrEmpty(Address.Text)) d += Environment.NewLine + "მისამართი";            
            if (string.IsNullOrEmpty(Mobile.Text)) d += Environment.NewLine + "მობილური";
            if (string.IsNullOrEmpty(d)) return true;
            else
            {d = "ველების შევსება აუცილებელია:" + Environment.NewLine + d; Instance.Show(d);return false;}            
        }
        private async void TaxID_Completed(object sender, EventArgs e)
        {
            clsResult Ro = clsResult.Object(enUrlCommand.GetNameFromRs, TaxID.Text).Result;
            if (!Ro.Successed)
            { isPayer.Text = string.Empty;await Instance.Error(Ro.Message);return; }
            Name.Text = Ro.Table.Rows[0]["Name"].ToString();
            isPayer.Text = Convert.ToBoolean(Ro.Table.Rows[0]["isPayer"]) ? "გადამხდელი" : "არ არის გადამხდელი";
            Name.Focus();
        }
    }
}
