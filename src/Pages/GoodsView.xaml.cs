/*
 * Shows one item's details, looked up by bar code, and lets the user change that item's quantity
 * and price in the shared list Instance.DocGoods. The constructor stores the bar code and calls
 * GetData. GetData fills the labels, hides empty fields, and shows the stock list and the photo.
 * It also calls ShowEditor, which opens the editor only when the bar code is already in DocGoods.
 * Saving writes the edited values back into that list and closes the page.
 */
using LANTADEX.Classes;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoodsView : ContentPage
    {
        string GoodsBarCode;
        /// <summary>
        /// Set from the item's WebLink in GetData and opened in the browser when the link is
        /// tapped.
        /// </summary>
        string PhotoLink;

        public GoodsView(string barCode)
        {
            InitializeComponent();
            GoodsBarCode = barCode;
            // GetData blocks on .Result before its first await, so the data request runs inside
            // the constructor.
            GetData();

            TapRec.Tapped += (sender, e) => {
                Browser.OpenAsync(PhotoLink);
            };            
        }

        async void GetData()
        {            
            if (GoodsBarCode == null) return;
            if (string.IsNullOrEmpty(GoodsBarCode)) return;

            MyGoodsView g = null;
            clsResult R = clsResult.Object(enUrlCommand.GoodsView, GoodsBarCode).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }

            try
            {
                // Building the model from the returned items can throw; the message is shown and
                // the fields stay empty.
                g = new MyGoodsView(R.Items);
            }
            catch (Exception ex)
            {
                await Instance.Show(ex.Message);
                return;
            }            

            if (g == null) return;

            ListViewS.ItemsSource = g.List;

            ID.Text = g.GoodsID.ToString();
            BarCode.Text = g.BarCode;
            GoodsName.Text = g.GoodsName;
            BrandName.Text = g.BrandName;
            GroupName.Text = g.GroupName;
            CategoryName.Text = g.CategoryName;
            UnitName.Text = g.UnitName;
            VatValue.Text = g.VatValue;
            Note.Text = g.Note;
            WebLink.Text = g.WebLink;
            PhotoLink = g.WebLink;

            // The note frame and the link label appear only when their text is present.
            frmNote.IsVisible = !string.IsNullOrEmpty(g.Note);
            lblPhotoLink.IsVisible = !string.IsNullOrEmpty(g.WebLink);            

            BrandName.IsVisible = !string.IsNullOrEmpty(g.BrandName);
            BrandNameLabel.IsVisible = !string.IsNullOrEmpty(g.BrandName);
            GroupName.IsVisible = !string.IsNullOrEmpty(g.GroupName);
            GroupNameLabel.IsVisible = !string.IsNullOrEmpty(g.GroupName);
            CategoryName.IsVisible = !string.IsNullOrEmpty(g.CategoryName);
            CategoryNameLabel.IsVisible = !string.IsNullOrEmpty(g.CategoryName);
            UnitName.IsVisible = !string.IsNullOrEmpty(g.UnitName);
            UnitNameLabel.IsVisible = !string.IsNullOrEmpty(g.UnitName);
            
            ShowEditor();
            // Each row of the list gets 70 units of height, so 3 rows give 210.
            frmSaldo.HeightRequest = g.List.Count * 70;

            if (g.Photo == null) return;
            frmPhoto.IsVisible = true;

            // The same stream object is returned each time the image factory is called.
            Stream strm = new MemoryStream(g.Photo);

            imagePhoto.Source = ImageSource.FromStream(() => { return strm; });
        }

        /// <summary>
        /// Goes on to the price field when the user may edit prices; otherwise it saves at once.
        /// </summary>
        void popQuantity_Completed(object sender, EventArgs e)
        {
            if (Instance.User.EditPrice)
            {
                popPrice.Focus();
            }
            else
            {
                popSave_Clicked(null, null);
            }
        }

        void popPrice_Completed(object sender, EventArgs e)
        {
            popSave_Clicked(null, null);
        }

        async void popSave_Clicked(object sender, EventArgs e)
        {
            if (Instance.DocGoods == null) return;

            // ind follows g's position so that its clone can replace it in place.
            int ind = 0;
            foreach (MyGoods.Item g in Instance.DocGoods)
            {
                if (g.BarCode.Equals(GoodsBarCode))
                {
                    decimal q = decimal.Zero, p = decimal.Zero;

                    // Text that does not parse leaves q or p at zero. A blank quantity therefore
                    // removes the item, and a price of zero or less keeps the old price.
                    try { q = Convert.ToDecimal(popQuantity.Text); } catch { };
                    try { p = Convert.ToDecimal(popPrice.Text); } catch { };
                    if (q >= 0) g.QuantityR = q;
                    if (p > 0) g.Price = p;

                    if (q == 0)
                    {
                        // The break below ends the loop right after this change, so the list is
                        // not enumerated again.
                        Instance.DocGoods.Remove(g);                        
                    }
                    else
                    {
                        Instance.DocGoods[ind] = g.Clone;
                    }                    
                    
                    await Navigation.PopAsync();
                    break;
                }
                ind++;
            }
        }

        void ShowEditor()
        {
            if (Instance.DocGoods == null) return;
            foreach (MyGoods.Item g in Instance.DocGoods)
            {
                if (g.BarCode.Equals(GoodsBarCode))
                {                    
                    popTitle.Text = g.GoodsName;
                    popQuantityDesc.Text = g.UnitName;
                    // Shows at least two and at most six decimals, so 12.5 becomes "12.50".
                    popPrice.Text = g.Price.ToString("0.00####");
                    popQuantity.Text = g.QuantityR.ToString();
                    popPrice.IsEnabled = Instance.User.EditPrice;                                        
                    
                    // A zero quantity is shown as an empty field.
                    if (g.QuantityR == 0) popQuantity.Text = string.Empty;
                    
                    // The editor appears only for an item found in DocGoods.
                    frmItem.IsVisible = true;
                    break;
                }
            }
        }

    }
}
