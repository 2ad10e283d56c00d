/*
 * Shows waybills fetched from the server for the period chosen in a picker, filters them locally
 * by a search box, and shows the count and total amount of the visible rows in a footer. Changing
 * the period reloads data from the server into the docs field. Typing in the search box only
 * refilters that cached list through BindData, which ends by recomputing the totals. Row context
 * actions close a waybill and then reload, or open its buy point or document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WayBills : ContentPage
    {
        /// <summary>
        /// Holds the full unfiltered result of the last successful load. It stays null until the
        /// first one, and a failed load leaves the previous list in place.
        /// </summary>
        List<MyWayBills.Item> docs = null;
        public WayBills()
        {
            InitializeComponent();

            // The order of these entries matters, because LoadData sends the selected index as the
            // period code and entry 0 is the default.
            Periods.Items.Add("მიმდინარე დღე");
            Periods.Items.Add("დღეს და გუშინ");
            Periods.Items.Add("ბოლო 10 დღე");
            Periods.Items.Add("ყველა დასახური");
            Periods.SelectedIndex = 0;

            LoadData();
        }
        private async void LoadData()
        {
            // The picker index is sent as the period code.
            clsResult R = await clsResult.Object(enUrlCommand.WayBills, Periods.SelectedIndex.ToString());
            // On failure, docs and the displayed list are left unchanged.
            if (!R.Successed) { await Instance.Error(R.Message); return; }

            this.docs = MyWayBills.Instance(R.Items);
            this.BindData();
        }
        private void BindData()
        {
            // The list is cleared first so that it stays empty, rather than showing stale rows,
            // when docs is null.
            this.ListViewD.ItemsSource = null;

            if (this.docs == null) return;

            string filter = string.Empty;
            if (this.Search.Text == null)
            {
                filter = string.Empty;
            }
            else
            {
                filter = this.Search.Text;
            }
            List<MyWayBills.Item> items = new List<MyWayBills.Item>();
            foreach (MyWayBills.Item item in this.docs)
            {
                // A row is dropped only when the filter is non-empty, none of the four text fields
                // contains it, and the amount text with spaces and commas removed does not contain
                // it either. For example, the filter "1234" still keeps an amount whose text is
                // "1234.50". Matching is case-sensitive.
                if (
                        (
                            !string.IsNullOrEmpty(filter)
                            &&
                            (
                                !item.WAYBILL_NUMBER.Contains(filter) &&
                                !item.BUYER_TIN.Contains(filter) &&
                                !item.BUYER_NAME.Contains(filter) &&
                                !item.END_ADDRESS.Contains(filter)
                            )
                        )
                        &&
                        !(item.AMOUNT.ToString().Replace(" ", "").Replace(",", "").Contains(filter))
                   )
                {
                    continue;
                }
                items.Add(item);
            }
            this.ListViewD.ItemsSource = items;
            this.SetTotals();
        }
        private void SetTotals()
        {
            this.footerCount.Text = "0";
            this.footerTotal.Text = "0.00";

            if (this.docs == null) return;

            decimal tot = 0;
            int n = 0;
            // This sums the filtered ItemsSource rather than docs, so the footer reflects only the
            // visible rows.
            foreach (MyWayBills.Item d in this.ListViewD.ItemsSource)
            {
                tot += d.AMOUNT;
                n++;
            }

            this.footerCount.Text = n.ToString("N0");
            this.footerTotal.Text = tot.ToString("N2");
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.BindData();
        }
        private void Periods_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.LoadData();
        }

        private async void conCall_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem; if (menuitem == null) return;
            MyWayBills.Item wb = menuitem.BindingContext as MyWayBills.Item; if (wb == null) return;
            // The waybill is closed only after the user confirms this prompt.
            bool answer = await Instance.Ask("თქვენ აირჩიეთ სასაქონლო ზედნადები N " + wb.WAYBILL_NUMBER + Environment.NewLine + wb.BUYER_NAME + Environment.NewLine + wb.END_ADDRESS + Environment.NewLine + Environment.NewLine + "ნამდვილად გინდა სასაქონლო ზედნადების დახურვა?");
            if (!answer) return;

            clsResult R = await clsResult.Object(enUrlCommand.CloseWB, wb.ID.ToString());
            if (!R.Successed) { await Instance.Error(R.Message); return; }
            // The list is reloaded so that the waybill's state after closing comes from the
            // server.
            this.LoadData();
        }
        private async void conViewOrg_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem; if (menuitem == null) return;
            MyWayBills.Item wb = menuitem.BindingContext as MyWayBills.Item; if (wb == null) return;
            // A BuyPointID of zero means there is no buy point, so nothing opens.
            if (wb.BuyPointID == 0) return;

            var page = new BuyPointView(wb.BuyPointID);
            await this.Navigation.PushModalAsync(page);
        }
        private async void conViewDoc_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem; if (menuitem == null) return;
            MyWayBills.Item wb = menuitem.BindingContext as MyWayBills.Item; if (wb == null) return;

            var page = new DocView(wb.DocID);
            // The document page is pushed onto the navigation stack, unlike the buy point page,
            // which opens modally.
            await Navigation.PushAsync(page);
        }
    }
}
