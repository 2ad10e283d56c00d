/*
 * Loads one document by its ID and shows it. The constructor stores the ID and starts GetData,
 * which blocks on the server request, builds a MyDocView from the returned items and then sets
 * field visibility by document type and commit state. It then binds the matching buy point and
 * goods rows and totals the item amounts. Tapping a goods row opens its detail modally. The commit
 * toolbar button sends a commit request and closes the page on success.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocView : ContentPage
	{
        /// <summary>
        /// Set only by GetData; the commit handler reads its DocID.
        /// </summary>
        LANTADEX.Classes.MyDocView doc = null;
        int DocID = 0;
		public DocView (int docID)
		{
			InitializeComponent ();
            DocID = docID;
            GetData();
		}

        private async void GetData()
        {
            // A zero or negative ID leaves the page with its XAML defaults.
            if (!(DocID > 0)) return;

            // Reading Result blocks the calling thread until the request finishes, so the
            // constructor waits for this call.
            clsResult R = clsResult.Object(enUrlCommand.DocView, DocID.ToString()).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            else
            {
                doc = new MyDocView(R.Items);
            }
            if (doc == null) return;
            // An empty item list stops here, before any field or title is filled.
            if (doc.Items.Count == 0) return;
            this.Title = doc.DocType;

            // For type 114 the buy point frame is hidden either way; every other type hides the
            // stock name instead.
            if (doc.DocTypeID == 114)
            {
                if (!doc.Commited)
                {
                    frmBuyPoint.IsVisible = false;
                    ToolbarItem ti = new ToolbarItem();
                    ti.Text = "დამოწმება";
                    ti.Priority = 0;
                    ti.Order = ToolbarItemOrder.Primary;
                    // The toolbar item exists only for uncommitted documents, so btnCommit_Clicked
                    // never runs before doc is set.
                    ti.Clicked += btnCommit_Clicked;
                    ti.IconImageSource = ImageSource.FromUri(new Uri("https://assets.example/content/xamarin/check.png"));
                    this.ToolbarItems.Add(ti);
                }
                frmBuyPoint.IsVisible = false;
            }
            else
            {
                StockName.IsVisible = false;
                lblStockName.IsVisible = false;
            }

            ID.Text = doc.DocID.ToString();
            DocN.Text = doc.DocNumber.ToString();
            DocType.Text = doc.DocType;
            FormDate.Text = doc.FormDate;
            StockName.Text = doc.StockName;
            DocAmount.Text = doc.DocAmount.ToString("N2");

            // When the ID and number print the same, the number row is hidden.
            if (ID.Text.Equals(DocN.Text))
            {
                lblDocN.IsVisible = false;
                DocN.IsVisible = false;
            }
            
            MyBuyPoints.Item buyPoint = null;
            foreach (MyBuyPoints.Item b in Instance.xBuyPoints)
            {
                if (doc.BuyPointID == b.BuyPointID)
                {
                    buyPoint = b;
                    break;
                }
            }
            List<MyBuyPoints.Item> BL = new List<MyBuyPoints.Item>();
            // If no buy point matched, the list holds a single null entry.
            BL.Add(buyPoint);
            ListViewB.ItemsSource = BL;

            if (doc.DocType.Equals("გადახდა"))
            {
                frmGoods.IsVisible = false;
                frmFooter.IsVisible = false;
            }
            else
            {
                ListViewG.ItemsSource = doc.Items;
                lblDocAmount.IsVisible = false;
                DocAmount.IsVisible = false;
            }

            decimal fT = 0;
            int fC = 0;

            // Totals run even when the goods frame is hidden; amounts 2.50 and 3.00 give 5.50 and
            // count 2, and a total of zero or less hides frmTotal.
            foreach (MyGoods.Item i in doc.Items)
            {
                fT += i.Amount;
                fC++;
            }
            frmTotal.IsVisible = fT > 0;
            footerTotal.Text = fT.ToString("N2");
            footerCount.Text = fC.ToString();
        }

        private async void ListViewG_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // GetData binds ListViewG to the document's MyGoods.Item rows.
            MyGoods.Item it = (MyGoods.Item)e.Item;
            GoodsView p = new GoodsView(it.BarCode);
            await Navigation.PushModalAsync(p);
        }

        private async void btnCommit_Clicked(object sender, EventArgs e)
        {
            bool answer = await Instance.Ask("დავამოწმოთ დოკუმენტი?");
            if (!answer) return;

            clsResult R = clsResult.Object(enUrlCommand.Commit115, doc.DocID.ToString(), null).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            // Reached only after a successful commit; on failure the error is shown and the page
            // stays open.
            await Navigation.PopAsync();
        }
    }
}
