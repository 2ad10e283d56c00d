/*
 * Shows the price list for the buy point held in Instance.SelectedBuyPoint. OnAppearing shows that
 * point in ListViewB and calls LoadData, which fetches the items into the list field and fills the
 * GoodsGroup picker with group names. Picker and search changes call RefreshData, which filters
 * the list into ListViewG and the footer count. Tapping the buy point clears the selection and
 * opens BuyPoints; the next OnAppearing loads again. Context-menu handlers call, view or open the
 * site of the shown buy point.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceList : ContentPage
    {
        /// <summary>
        /// Last price list loaded for the selected buy point; null until a load succeeds and after
        /// one fails, and RefreshData shows nothing while it is null.
        /// </summary>
        List<MyPriceList.Item> list = null;
        /// <summary>
        /// Stays false until InitializeComponent returns, so LoadData does nothing if picker events
        /// fire while the XAML is still loading.
        /// </summary>
        bool Loaded = false;

        public PriceList()
        {
            InitializeComponent();
            Loaded = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Instance.SelectedBuyPoint == null) return;

            // ListViewB is bound to a one-item list so the single selected point uses the same row
            // template as a list.
            List<MyBuyPoints.Item> data = new List<MyBuyPoints.Item> { Instance.SelectedBuyPoint };
            ListViewB.ItemsSource = data;

            if (Instance.SelectedBuyPoint.BuyPointID != 0) ListViewB.HeightRequest = 60;

            LoadData();
        }

        #region Оформление
        void ListViewB_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The selection is replaced before BuyPoints opens, and the OnAppearing that follows
            // loads prices for whatever point is chosen there.
            Instance.SelectedBuyPoint = new MyBuyPoints.Item();

            BuyPoints B = new BuyPoints();
            Navigation.PushModalAsync(B);
        }

        private async void LoadData()
        {
            if (!Loaded) return;

            // The buy point ID is sent as the text argument of the PriceList request.
            clsResult R = await clsResult.Object(enUrlCommand.PriceList, Instance.SelectedBuyPoint.BuyPointID.ToString());

            if (!R.Successed)
            {
                list = null;
                // Clears ListViewG and sets the footer to 0 before the error is shown.
                RefreshData();
                await Instance.Error(R.Message);
            }
            else
            {
                list = MyPriceList.Instance(R.Items);
            }

            GoodsGroup.Items.Clear();

            // Index 0 is the entry RefreshData treats as "every group".
            GoodsGroup.Items.Add("ყველა ჯგუფი");

            // After a failed load, list is null, so no earlier buy point's groups are listed.
            if (list == null) return;

            // Used only for its keys: it drops duplicate group names and keeps them sorted; the
            // int values are unused.
            SortedList<string, int> groups = new SortedList<string, int>();

            foreach (MyPriceList.Item G in list)
            {
                if (!groups.ContainsKey(G.GroupName)) groups.Add(G.GroupName, 0);
            }

            foreach (string G in groups.Keys)
            {
                GoodsGroup.Items.Add(G);
            }

            // If this changes the index, GoodsGroup_SelectedIndexChanged runs and rebuilds the
            // goods list.
            GoodsGroup.SelectedIndex = 0;
        }

        void Periods_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadData();
        }

        void ListViewG_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MyPriceList.Item P = ((MyPriceList.Item)e.Item);
            if (P == null) return;

            GoodsView GoodsView = new GoodsView(P.BarCode);
            Navigation.PushAsync(GoodsView);
        }

        void GoodsGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GoodsGroup.SelectedItem == null) return;
            RefreshData();
        }

        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshData();
        }

        void RefreshData()
        {
            ListViewG.ItemsSource = null;

            footerCount.Text = "0";

            if (list == null || GoodsGroup.SelectedItem == null) return;

            int count = 0;

            List<MyPriceList.Item> data = new List<MyPriceList.Item>();

            foreach (MyPriceList.Item item in list)
            {
                // Index 0 lets every item through whatever its group name.
                if (GoodsGroup.SelectedItem.ToString().Equals(item.GroupName) || GoodsGroup.SelectedIndex == 0)
                {
                    string filter = Search.Text;

                    if (!string.IsNullOrEmpty(filter))
                    {
                        // The match is case-sensitive and can hit either field; filter "12" keeps
                        // an item with barcode "4601234" even if its name lacks "12".
                        if (!item.BarCode.Contains(filter) && !item.GoodsName.Contains(filter)) continue;
                    }

                    data.Add(item);
                    count += 1;
                }
            }

            ListViewG.ItemsSource = data;
            footerCount.Text = count.ToString();
        }
        #endregion

        #region Меню

        void conCall_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            MyBuyPoints.Item Item = menuItem.BindingContext as MyBuyPoints.Item;
            if (Item == null) return;

            // ID 0 is skipped here and in conView_Clicked, matching the shorter row OnAppearing
            // keeps for it.
            if (Item.BuyPointID == 0) return;

            Instance.CallTo(Item.Phone);
        }

        async void conView_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;

            int bID = (menuitem.BindingContext as MyBuyPoints.Item).BuyPointID;

            if (bID == 0) return;

            BuyPointView p = new BuyPointView(bID);

            await Navigation.PushModalAsync(p);
        }

        async void conSite_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;

            MyBuyPoints.Item Item = (MyBuyPoints.Item)menuitem.BindingContext;

            // A null or empty site shows an error instead of opening a URL.
            if (string.IsNullOrEmpty(Item.WebSite))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
                return;
            }

            Instance.GoToUrl(Item.WebSite);
        }

        #endregion
    }
}
