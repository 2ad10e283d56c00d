/*
 * Looks up goods by a barcode that is typed or scanned, lists the matches and opens a modal detail
 * page. The search button and the scanner both feed GetData, which clears the list, queries with
 * the barcode text and binds the returned items. The toolbar handler shows and hides the scanner,
 * and the scan callback reuses it to close the scanner after a hit.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoodsList : ContentPage
    {
        public GoodsList()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page reappears, the field gets focus and is emptied, ready for a new
            // code.
            BarCode.Focus();
            BarCode.Text = string.Empty;
        }
        private async void GetData()
        {
            ListGoods.ItemsSource = null;
            // Input shorter than three characters after trimming leaves the list cleared and sends
            // no request.
            if (BarCode.Text.Trim().Length < 3) return;

            clsResult R = clsResult.Object(enUrlCommand.GoodsList, BarCode.Text).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            List<MyGoodsList.Item> l = MyGoodsList.Instance(R.Items);
            ListGoods.ItemsSource = l;
            if (l.Count == 1)
            {
                // The comparison uses the untrimmed field text, so "123 " with a trailing space
                // lists item "123" without opening it.
                if (l[0].BarCode.Equals(BarCode.Text)) ViewGoods(l[0].BarCode);
            }
        }
        private void BarCode_SearchButtonPressed(object sender, EventArgs e)
        {
            GetData();
        }
        private void ListGoods_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MyGoodsList.Item d = (MyGoodsList.Item)e.Item;
            ViewGoods(d.BarCode);
        }
        private async void ViewGoods(string barCode)
        {
            GoodsView p = new GoodsView(barCode);
            await Navigation.PushModalAsync(p);
        }

        private void ZXingScannerView_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Results queued before the scanner was hidden are dropped.
                if (!myScaner.IsScanning) return;
                BarCode.Text = result.Text;
                GetData();
                // The scanner is visible at this point, so the toggle hides it and stops scanning.
                ToolbarItem_Clicked(null, null);
            });
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Reads IsVisible before the next line flips it, so scanning starts exactly when the
            // view is being shown and stops when it is hidden.
            myScaner.IsScanning = !myScaner.IsVisible;
            myScaner.IsVisible = !myScaner.IsVisible;
        }
    }
}
