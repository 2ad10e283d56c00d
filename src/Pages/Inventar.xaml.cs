/*
 * Runs a stock-count screen: the user looks up a count document by number, then scans or types
 * product barcodes, sees each product's balance and already-recorded quantity, and saves a counted
 * quantity to the server. Lookups and saves go through clsResult.Object with an enUrlCommand, and
 * JSON results are turned into clsInventarDoc or clsInventarItem. The Doc and Item fields hold the
 * current document and product for all handlers. A document must be found first, because the
 * barcode lookup and the save both send Doc.Id. After a save or cancel, the form is cleared for
 * the next product.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace LANTADEX.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Inventar : ContentPage
    {
        public Inventar()
        {
            InitializeComponent();
            Title = "ინვენტარიზაცია";
            // Each camera read that passes the check in OnScanResult adds ScanQ to Counted, and
            // the 2000 ms delay limits how often one held barcode can be read again.
            myScaner.Options.PureBarcode = true;
            myScaner.Options.DelayBetweenContinuousScans = 2000;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The document field is enabled only until a document is found, so focus goes there
            // only before the first successful lookup.
            if (DocId.IsEnabled) DocId.Focus();
            if (!myScaner.IsScanning) myScaner.IsScanning = true;
        }

        private async void DocId_SearchButtonPressed(object sender, EventArgs e)
        {
            // Details are hidden before the lookup, so a failed lookup leaves them hidden.
            lblDate.IsVisible = false;
            lblNote.IsVisible = false;
            DocDate.IsVisible = false;
            DocNote.IsVisible = false;
            stackGoods.IsVisible = false;
            DocId.IsEnabled = true;

            clsResult R = clsResult.Object(enUrlCommand.InventarDoc, DocId.Text).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                DocId.Focus();
                return;
            }

            // Instance returns an empty document (Id 0) when the JSON is not a list or the list is
            // empty, instead of throwing; no document is found then.
            Doc = clsInventarDoc.Instance(R.Items.ToString());
            if (Doc.Id == 0)
            {
                await Instance.Error($"აღწერის დოკუმენტი {DocId.Text} ვერ მოიძებნა");
                DocId.Focus();
                return;
            }
            DocDate.Text = Doc.FormDate.ToString("dd MMMM yyyy");
            DocNote.Text = Doc.Note;

            lblDate.IsVisible = true;
            lblNote.IsVisible = true;
            DocDate.IsVisible = true;
            DocNote.IsVisible = true;
            stackGoods.IsVisible = true;
            // Locking the document field keeps Doc fixed while products are counted against it.
            DocId.IsEnabled = false;
            BarCode.Focus();

        }

        private async void BarCode_SearchButtonPressed(object sender, EventArgs e)
        {
            var list = new Dictionary<string, string>
            {
                { "BarCode", BarCode.Text}
            };

            // The document Id goes in as the command argument and the barcode as a named value, so
            // an item is always looked up within the current document.
            clsResult R = clsResult.Object(enUrlCommand.InventarItem, $"{Doc.Id}", list).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }

            Item = clsInventarItem.Instance(R.Items.ToString());

            // If no product is found (GoodsAccID is 0 or less), nothing on the page changes.
            if (Item.GoodsAccID > 0)
            {
                lblGoodsName.Text = Item.GoodsName;
                lblGoodsNote.Text = Item.GoodsNote;

                lblSaldo.Text = $"{Item.Saldo:# ##0.###} " + Item.Unit;
                lblQuantity.Text = $"{Item.Quantity:# ##0.###}   " + Item.Edition;

                // Adds this scan's quantity to the number already in the field, so repeated scans
                // of one product accumulate; an empty or non-numeric field counts as 0, and
                // ToString("#.###") turns a zero total into an empty string.
                decimal.TryParse(Counted.Text, out decimal counted);
                // Example: a field holding "2" and a ScanQ of 1 gives "3".
                Counted.Text = (counted + Item.ScanQ).ToString("#.###");


                // Disabling BarCode keeps its text, so OnScanResult accepts only this same barcode
                // until cancel or save clears it.
                BarCode.IsEnabled = false;
                myScaner.IsVisible = false;
                stackLast.IsVisible = true;
                stackCommands.IsVisible = true;


                return;
            }

        }

        private void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            // The scan callback is marshalled to the main thread because it changes UI controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                var scanned = result.Text;

                try
                {
                    // A scan is accepted when no barcode is entered yet or it matches the current
                    // one. A repeat of the current product searches again and adds to the count.
                    if (String.IsNullOrEmpty(BarCode.Text) || BarCode.Text.Equals(scanned))
                    {
                        Xamarin.Essentials.Vibration.Vibrate(200);
                        BarCode.Text = scanned;
                        BarCode_SearchButtonPressed(null, null);
                    }
                    else
                    {
                        // A longer vibration than the 200 ms one for an accepted scan marks a
                        // different product.
                        Xamarin.Essentials.Vibration.Vibrate(1500);
                        Instance.Show($"თქვენ დაასკანერეთ სხვა პროდუქტი");
                    }
                }
                catch (Exception Error)
                {
                    Instance.Show(Error.Message);
                }
            });
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Resets Item to an empty object, so a later save without a new lookup sends zero ids.
            Item = new clsInventarItem();
            BarCode.Text = string.Empty;
            lblGoodsName.Text = string.Empty;
            lblGoodsNote.Text = string.Empty;
            lblSaldo.Text = string.Empty;
            lblQuantity.Text = string.Empty;
            // The scanner view is not shown again here; the toolbar item toggles it back.
            Counted.Text = "0";

            BarCode.IsEnabled = true;
            BarCode.Focus();
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // An empty or non-numeric count is not saved.
            if (!decimal.TryParse(Counted.Text, out decimal q))
            {
                await Instance.Error("მიუთითეთ დათვლილი რაოდენობა");
                Counted.Focus();
                return;
            }

            // A Quantity above 0 means the product was already counted in this document.
            // Dismissing the sheet or choosing its cancel text hits the default branch and saves
            // nothing.
            if (Item.Quantity > 0)
            {
                string action = await DisplayActionSheet("საქონელი უკვე აღწერილია, როგორ მოვიქცეთ", "არ ვიცი", null, "დავუმატოთ", "გადავაწეროთ");
                switch (action)
                {
                    default:
                        return;
                    case "დავუმატოთ":
                        // First named choice adds the stored quantity. Example: stored 5, counted
                        // 3, saves 8. The second choice saves 3 as entered.
                        q += Item.Quantity;
                        break;
                    case "გადავაწეროთ":
                        break;
                }
            }

            try
            {
                var list = new Dictionary<string, string>
                {
                    { "ItemID", $"{Item.Id}"},
                    { "GoodsAccID", $"{Item.GoodsAccID}"},
                    { "Saldo", $"{Item.Saldo}"},
                    { "Quantity", $"{ q }"},
                    { "Cost", $"{Item.Cost}"},
                    { "UserName", Instance.User.ManagerName }
                };

                clsResult R = clsResult.Object(enUrlCommand.InventarSave, $"{Doc.Id}", list).Result;
                if (!R.Successed)
                {
                    await Instance.Error(R.Message);
                    return;
                }

                try
                {
                    // Shows the previous save so the user can check it while counting the next
                    // product.
                    lblLastCount.Text = "ბოლო დათვლა: " + Counted.Text + " " + Item.Unit;
                    lblLastDesc.Text = Item.BarCode + " " + Item.GoodsName;
                }
                catch
                {
                }

                // Reuses the cancel handler to clear the form for the next product.
                btnCancel_Clicked(null, null);

            }
            catch (Exception ex)
            {
                await Instance.Show(ex.Message);
            }


        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The scanner and the last-count/command panels are always left in opposite visibility
            // states.
            myScaner.IsVisible = !myScaner.IsVisible;
            stackLast.IsVisible = !myScaner.IsVisible;
            stackCommands.IsVisible = !myScaner.IsVisible;
        }


        public class clsInventarDoc
        {
            public int Id;
            public DateTime FormDate;
            public string Stock;
            public string Note;

            /// <summary>
            /// Takes the first element of a JSON array. If the text cannot be parsed or yields
            /// null, the exception is swallowed and an empty document with Id 0 is returned.
            /// </summary>
            public static clsInventarDoc Instance(string json)
            {
                List<clsInventarDoc> Docs;
                try
                {
                    Docs = JsonConvert.DeserializeObject<List<clsInventarDoc>>(json);
                    return Docs[0];
                }
                catch
                {
                }

                return new clsInventarDoc();
            }


        }

        public class clsInventarItem
        {
            public long Id;
            public string BarCode;

            public int GoodsAccID;
            public string GoodsName;
            public string GoodsNote;
            public string Unit;

            public decimal Saldo;
            public decimal Quantity;
            public decimal Cost;

            public string Edition;
            public decimal ScanQ;

            /// <summary>
            /// Works like clsInventarDoc.Instance. Failure gives an empty item whose GoodsAccID of
            /// 0 makes BarCode_SearchButtonPressed do nothing.
            /// </summary>
            public static clsInventarItem Instance(string json)
            {
                List<clsInventarItem> Docs;
                try
                {
                    Docs = JsonConvert.DeserializeObject<List<clsInventarItem>>(json);
                    return Docs[0];
                }
                catch
                {
                }

                return new clsInventarItem();
            }
        }

        /// <summary>
        /// Both fields start as empty objects so handlers can read them before any lookup without a
        /// null check.
        /// </summary>
        clsInventarDoc Doc = new clsInventarDoc();
        clsInventarItem Item = new clsInventarItem();




    }
}
