/*
 * Lets the user pick goods and quantities for a document of the type passed to the constructor.
 * CloneList builds goodsList as clones from a per-type source list (or, for an operator on a sale,
 * from a server request), applies the buy point's price list and merges the document's existing
 * lines. LoadGroups then fills the group picker, whose selection change drives LoadGoods.
 * LoadGoods filters goodsList by group and search text into showList, which the list view shows; a
 * tap or a barcode match opens an inline editor whose edits PopSave_Clicked writes back into both
 * lists. Saving copies entries with a positive quantity into Instance.DocGoods and closes the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using System.Collections.ObjectModel;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Goods : ContentPage
    {
        /// <summary>
        /// Clones of the goodsList entries that match the current group and search text; rebuilt on
        /// every LoadGoods call and bound to the list view.
        /// </summary>
        ObservableCollection<Classes.MyGoods.Item> showList;
        /// <summary>
        /// Chooses which source list CloneList copies from; it is set in the constructor before
        /// CloneList runs.
        /// </summary>
        enDocType DocType = enDocType.None;
        /// <summary>
        /// Working copy of the goods for this page; it stays null until CloneList has built it, and
        /// LoadGroups and LoadGoods return early until then.
        /// </summary>
        List<Classes.MyGoods.Item> goodsList = null;

        public Goods(enDocType docType)
        {
            InitializeComponent();
            DocType = docType;
            // CloneList is async and not awaited, so the constructor can return before goodsList
            // exists.
            CloneList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If goodsList is still null this does nothing; CloneList calls LoadGroups itself once
            // the list is built.
            LoadGroups();
            Search.Focus();
        }

        private void LoadGroups()
        {
            if (goodsList == null) return;

            GoodsGroup.Items.Clear();
            // This entry sits at index 0, which LoadGoods treats as no group restriction.
            GoodsGroup.Items.Add("ყველა ჯგუფი");

            // Keying by group name removes duplicates and gives the names in sorted order; only
            // the keys are used, and every value is 0.
            SortedList<string, int> groups = new SortedList<string, int>();
            foreach (var q in goodsList)
            {
                if (string.IsNullOrEmpty(q.GroupName)) continue;
                if (!groups.ContainsKey(q.GroupName))
                    groups.Add(q.GroupName, 0);
            }

            foreach (var g in groups.Keys)
            {
                GoodsGroup.Items.Add(g);
            }

            // Changing the index raises SelectedIndexChanged, which runs LoadGoods and fills the
            // list.
            GoodsGroup.SelectedIndex = 0;
        }
        private void GoodsGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadGoods();
        }
        /// <summary>
        /// Returns the price of g in price list priceID, taken from the last matching row of
        /// Instance.xPrices. With no match, or a matching price of 0, a positive priceID falls back
        /// to g.Price. For example, priceID 3 with no row for the goods gives g.Price, while a
        /// negative priceID with no row gives 0.
        /// </summary>
        Decimal Price(int priceID, Classes.MyGoods.Item g)
        {
            Decimal p = 0;
            foreach (var t in Instance.xPrices)
            {
                if (t.GoodsID == g.GoodsID && t.TypeID == priceID)
                {
                    p = t.Price;
                }
            }
            if (p == 0 && priceID > 0)
            {
                p = g.Price;
            }
            return p;
        }
        async void LoadGoods()
        {
            if (goodsList == null)
                return;

            if (GoodsGroup.SelectedItem == null)
                return;

            string group = "";
            string filter = Search.Text;

            // At index 0, group stays empty and goods from every group pass the filter.
            if (GoodsGroup.SelectedIndex != 0)
                group = GoodsGroup.SelectedItem.ToString();


            showList = new ObservableCollection<Classes.MyGoods.Item>();

            foreach (Classes.MyGoods.Item g in goodsList)
            {
                if (string.IsNullOrEmpty(group) || group.Equals(g.GroupName))
                {
                    if (string.IsNullOrEmpty(filter))
                    {
                        // Rows are clones, so the list view holds objects distinct from goodsList;
                        // PopSave_Clicked writes edits back by GoodsAccID.
                        showList.Add(g.Clone);
                    }
                    else
                    {
                        // Matches a substring of either the barcode or the name; string.Contains
                        // compares ordinally and is case-sensitive.
                        if (g.BarCode.Contains(filter) | g.GoodsName.Contains(filter))
                            showList.Add(g.Clone);
                    }
                }
            }

            ListViewG.BeginRefresh();
            ListViewG.ItemsSource = null;
            ListViewG.ItemsSource = showList;
            ListViewG.EndRefresh();

            UpdateTotals();

            // Once a search or scan has produced a list, the scanner view is stopped and hidden.
            if (myScaner.IsVisible)
            {
                myScaner.IsScanning = false;
                myScaner.IsVisible = false;
            }
            // When exactly one item matches and the filter equals its full barcode, as after a
            // scan, that item is selected and opened in the editor. Clearing the search box then
            // raises Search_TextChanged, which reloads the unfiltered list.
            if (showList.Count==1 & !string.IsNullOrEmpty(filter))
            {
                await Instance.Show(filter.Equals(showList[0].BarCode).ToString());
                if (filter.Equals(showList[0].BarCode))
                {
                    ListViewG.SelectedItem = showList[0];
                    GoodsChecked(showList[0]);
                    Search.Text = String.Empty;
                }
            }
        }
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadGoods();
        }

        private void ListViewG_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // conCheck_Clicked acts only when sender is a MenuItem; the tapped item itself is
            // opened by the GoodsChecked call below.
            conCheck_Clicked(sender, e);
            Classes.MyGoods.Item q = e.Item as Classes.MyGoods.Item;
            GoodsChecked(q);
        }

        /// <summary>
        /// Applies the editor's quantity and price to the selected item. Text that does not parse
        /// leaves the value at 0, so a blank quantity sets QuantityR to 0, while a blank or zero
        /// price keeps the old price. A negative quantity is ignored. The edited object then
        /// replaces the first entry with the same GoodsAccID in showList and in goodsList, so both
        /// lists share it afterwards.
        /// </summary>
        private void PopSave_Clicked(object sender, EventArgs e)
        {
            Classes.MyGoods.Item q = ListViewG.SelectedItem as Classes.MyGoods.Item;

            if (q == null) return;

            Decimal qq = 0;
            Decimal qp = 0;

            try
            {
                qq = Convert.ToDecimal(popQuantity.Text.Trim());
            }
            catch
            {
            }

            try
            {
                qp = Convert.ToDecimal(popPrice.Text.Trim());
            }
            catch
            {
            }

            if (qq >= 0)
                q.QuantityR = qq;
            if (qp > 0)
                q.Price = qp;

            int c = 0;
            foreach (var t in showList)
            {
                if (t.GoodsAccID == q.GoodsAccID)
                {
                    showList[c] = q;
                    break;
                }
                c++;
            }


            c = 0;
            foreach (var t in goodsList)
            {
                if (t.GoodsAccID == q.GoodsAccID)
                {
                    goodsList[c] = q;
                    break;
                }
                c++;
            }
            UpdateTotals();
        }

        async private void btnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                bool answer = await DisplayAlert("კითხვა:", "ნამდვილად გინდათ უარი თქვათ საქონლის შერჩევაზე?", "კი", "არა");
                if (answer)
                    await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await Instance.Error(ex);
            }
        }

        /// <summary>
        /// Replaces Instance.DocGoods with the goodsList entries whose QuantityR is positive, in
        /// goodsList order, so lines set to 0 leave the document. The page's own objects are
        /// stored, not clones.
        /// </summary>
        async private void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                Instance.DocGoods = new List<Classes.MyGoods.Item>();
                foreach (Classes.MyGoods.Item g in goodsList)
                {
                    if (g.QuantityR > 0)
                        Instance.DocGoods.Add(g);
                }

                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await Instance.Error(ex);
            }
        }

        /// <summary>
        /// Copies a document line's quantity and price onto the goodsList entry with the same
        /// GoodsAccID and puts a clone of it in that slot; a line with no match is ignored.
        /// </summary>
        void RefreshListByDocGoods(Classes.MyGoods.Item chosenGoods)
        {
            int loopVar = 0;
            foreach (Classes.MyGoods.Item g in goodsList)
            {
                if (g.GoodsAccID == chosenGoods.GoodsAccID)
                {
                    g.QuantityR = chosenGoods.QuantityR;
                    g.Price = chosenGoods.Price;
                    goodsList[loopVar] = g.Clone;
                    break;
                }
                loopVar++;
            }
        }
    
        /// <summary>
        /// Builds goodsList from the source list that matches DocType. For a sale by an operator,
        /// the list is fetched from the server instead; a failed request shows its message and
        /// leaves goodsList null, so the page stays empty. Each item is cloned and, when the buy
        /// point has a price list, repriced through Price.
        /// </summary>
        public async void CloneList()
        {
            IList<Classes.MyGoods.Item> listFrom = null;
            switch (DocType)
            {
                case enDocType.Sale: listFrom = Instance.xGoods106; break;
                case enDocType.Order: listFrom = Instance.xGoods107; break;
                case enDocType.Return: listFrom = Instance.xGoods108; break;
            }

            if (DocType == enDocType.Sale)
            {
                if (Instance.UserType == enUserType.Operator)
                {

                    clsResult R = await clsResult.Object(enUrlCommand.Goods, "109");

                    if (!R.Successed)
                    {
                        await Instance.Error(R.Message);
                        return;
                    }

                    listFrom = Classes.MyGoods.Instance(R.Items);
                }
            }

            goodsList = new List<Classes.MyGoods.Item>();
            // A PriceListID of 0 keeps the catalogue prices unchanged.
            int priceID = Instance.SelectedBuyPoint.PriceListID;
            foreach (Classes.MyGoods.Item g in listFrom)
            {
                Classes.MyGoods.Item n = g.Clone;
                if (priceID != 0)
                    n.Price = Price(priceID, n);
                goodsList.Add(n);
            }

            // Quantities and prices already on the document are copied into goodsList once, when
            // it is built, so earlier choices reappear and later edits here survive a reload. The
            // entry is replaced by a clone, so the document's own objects are not shared with
            // this page.
            if (Instance.DocGoods != null)
            {
                foreach (Classes.MyGoods.Item g in Instance.DocGoods)
                {
                    RefreshListByDocGoods(g);
                }
            }
            // The list may arrive after the page has appeared, so the groups are built here too.
            LoadGroups();
        }

        /// <summary>
        /// Sums QuantityR × Price over the goodsList entries with a positive quantity, rounding
        /// each product to 2 decimals with halves away from zero, and counts those entries. For
        /// example, 3 × 1.335 = 4.005 adds 4.01. The totals cover all goods, not only the filtered
        /// rows.
        /// </summary>
        void UpdateTotals()
        {
            Decimal q = 0;
            Decimal n = 0;
            foreach (Classes.MyGoods.Item g in goodsList)
            {
                if (g.QuantityR > 0)
                {
                    q += Math.Round(g.QuantityR * g.Price, 2, MidpointRounding.AwayFromZero);
                    n++;
                }
            }
            footerTotal.Text = q.ToString("N2");
            footerCount.Text = n.ToString("N0");
        }

        /// <summary>
        /// Enter on the quantity moves to the price box when the user may edit prices; otherwise it
        /// closes the editor.
        /// </summary>
        private void popQuantity_Completed(object sender, EventArgs e)
        {
            if (Instance.User.EditPrice)
            {
                popPrice.Focus();
            }
            else
            {
                popCheck_Clicked(sender, e);
            }
        }
        /// <summary>
        /// Enter on the price closes the editor unless the quantity is empty, does not parse or is
        /// not positive, in which case focus goes back to the quantity box.
        /// </summary>
        private void popPrice_Completed(object sender, EventArgs e)
        {
            Decimal temp = 0;
            try
            {
                temp = Convert.ToDecimal(popQuantity.Text);
            }
            catch
            {
            }

            if (temp <= 0)
                popQuantity.Focus();
            else
                popCheck_Clicked(sender, e);
        }

        /// <summary>
        /// Opens the detail page, by barcode, for the item bound to the context menu entry.
        /// </summary>
        async private void conView_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;

            Classes.MyGoods.Item currentGood = menuitem.BindingContext as Classes.MyGoods.Item;

            if (currentGood == null) return;

            GoodsView frm = new GoodsView(currentGood.BarCode);
            await Navigation.PushModalAsync(frm);
        }

        private void conCheck_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            Classes.MyGoods.Item currentGood = menuitem.BindingContext as Classes.MyGoods.Item;
            GoodsChecked(currentGood);
        }

        void GoodsChecked(Classes.MyGoods.Item q)
        {
            if (q == null)
                return;

            popTitle.Text = q.GoodsName;
            popQuantityDesc.Text = q.UnitName;
            // Shows two to six decimals, e.g. 2.5 as 2.50 and 1.234567 unchanged.
            popPrice.Text = q.Price.ToString("0.00####");
            popQuantity.Text = q.QuantityR.ToString();
            popPrice.IsEnabled = Instance.User.EditPrice;
            // A zero quantity is shown as an empty box instead of 0.
            if (q.QuantityR == 0)
                popQuantity.Text = string.Empty;
            // The filters are hidden while the editor frame is shown, and popCheck_Clicked
            // reverses this.
            stackFilters.IsVisible = false;
            frmItem.IsVisible = true;
            popQuantity.Focus();
        }

        /// <summary>
        /// Each keystroke is saved at once, so the list and totals follow the typing. The focus
        /// check skips text changes made while the box is not focused.
        /// </summary>
        private void popQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (popQuantity.IsFocused)
                PopSave_Clicked(sender, e);
        }
        private void popPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (popPrice.IsFocused)
                PopSave_Clicked(sender, e);
        }

        private void popCheck_Clicked(object sender, EventArgs e)
        {
            frmItem.IsVisible = false;
            stackFilters.IsVisible = true;
            ListViewG.Focus();
        }

        /// <summary>
        /// The scan result is applied on the main thread, since the search box and list view are UI
        /// elements.
        /// </summary>
        void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Search.Text = result.Text;
                LoadGoods();
            });
        }

        /// <summary>
        /// IsScanning is set from the visibility before the visibility flips, so both end up equal:
        /// hidden and stopped, or shown and scanning.
        /// </summary>
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            myScaner.IsScanning = !myScaner.IsVisible;
            myScaner.IsVisible = !myScaner.IsVisible;
        }
    }
}
