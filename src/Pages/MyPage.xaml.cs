/*
 * Shows a tabbed page with three tabs: facts about the user and device, the user's goods balance
 * filtered by group and search text, and a list of targets. The selected tab's title is saved
 * under the "MyPageTab" property and read back on construction, so the page reopens on the same
 * tab. Balance goods and targets are fetched from the server only when their tab is first shown.
 * The fetched balance is kept in BalanceGoods and re-filtered by RefreshData whenever the group
 * picker or search text changes.
 */
using LANTADEX.Classes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LANTADEX.Pages
{
    public partial class MyPage : TabbedPage
    {
        /// <summary>
        /// Stays false during construction so that TabbedPage_CurrentPageChanged ignores tab
        /// switches made by the constructor and does not overwrite the saved title.
        /// </summary>
        bool Loaded = false;

        /// <summary>
        /// Null until LoadBalanceGoods succeeds; while null, RefreshData shows an empty list.
        /// </summary>
        List<Classes.MyBalance.Item> BalanceGoods = null;

        public MyPage()
        {
            InitializeComponent();
            LoadGeneralInfo();

            // A saved title that matches no case leaves the default page and loads nothing.
            switch (Instance.PropRead("MyPageTab"))
            {
                case "ზოგადი":
                    CurrentPage = TabGeneral;
                    break;
                case "ჩემი ნაშთი":
                    CurrentPage = TabMySaldo;
                    LoadBalanceGoods();
                    break;
                case "გეგმები":
                    CurrentPage = TabTargets;
                    LoadTargets();
                    break;
            }
            Loaded = true;
        }
        void LoadGeneralInfo()
        {
            var items = new List<KeyValuePair<string, string>>();

            items.Add(new KeyValuePair<string, string>("IMEI", Instance.IMEI));
            items.Add(new KeyValuePair<string, string>("პროფილი", Instance.User.ProfileX));
            // Operators get warehouse and discount rows, other users get vehicle and driver rows;
            // both get the price-edit permission row.
            if (Instance.UserType == enUserType.Operator)
            {
                items.Add(new KeyValuePair<string, string>("მომხმარებელი", Instance.User.ManagerName));
                items.Add(new KeyValuePair<string, string>("საწყობი", Instance.User.StockName));
                items.Add(new KeyValuePair<string, string>("ფასის ცვლილება", Instance.User.EditPrice ? "დაშვებულია" : "შეზღუდულია"));
                items.Add(new KeyValuePair<string, string>("ფასდაკლება", Instance.User.AllowDiscount ? "დაშვებულია" : "შეზღუდულია"));
            }
            else
            {
                items.Add(new KeyValuePair<string, string>("ავტომობილის N", Instance.User.BortN));
                items.Add(new KeyValuePair<string, string>("მენეჯერი", Instance.User.ManagerName));
                items.Add(new KeyValuePair<string, string>("მძღოლი", Instance.User.DriverName));
                items.Add(new KeyValuePair<string, string>("ფასის ცვლილება", Instance.User.EditPrice ? "დაშვებულია" : "შეზღუდულია"));
            }
            ListViewInfo.ItemsSource = items;
        }
        async void LoadBalanceGoods()
        {
            var R = clsResult.Object(enUrlCommand.MyBalances).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            BalanceGoods = MyBalance.Instance(R.Items);
             
            // The overall balance text comes from the first item, so a null or empty list throws
            // and the catch shows zero instead.
            try
            {
                AmountSaldo.Text = BalanceGoods[0].SaldoString;
            }
            catch
            {
                AmountSaldo.Text = "0.00 ₾";
            }

            GoodsGroup.Items.Clear();
            GoodsGroup.Items.Add("ყველა ჯგუფი");
            // With no data, the picker keeps only the all-groups entry.
            if (BalanceGoods == null) return;

            // The SortedList serves as a set, so each group appears once and in sorted order;
            // groups B, A, B give the picker entries all-groups, A, B.
            var Groups = new SortedList<string, int>();
            foreach (var G in BalanceGoods)
            {
                if (!Groups.ContainsKey(G.GroupName)) Groups.Add(G.GroupName, 0);
            }
            foreach (var G in Groups.Keys)
            {
                GoodsGroup.Items.Add(G);
            }
            // Selecting the first entry raises SelectedIndexChanged when the index changes, and
            // that handler calls RefreshData to fill the list.
            GoodsGroup.SelectedIndex = 0;
        }
        async void LoadTargets()
        {
            // Clearing first means a failed fetch leaves the source null, so the tab handler
            // fetches again on the next visit.
            ListViewTargets.ItemsSource = null;
            var R = clsResult.Object(enUrlCommand.Targets).Result;
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            var targets = Classes.MyTargets.Instance(R.Items);
            ListViewTargets.ItemsSource = targets;
        }

        void ListViewGoods_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var Good = (Classes.MyBalance.Item)e.Item;
            if (Good == null) return;
            GoodsView goodsView = new GoodsView(Good.BarCode);
            Navigation.PushAsync(goodsView);
        }

        void GoodsGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshData();
        }

        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshData();
        }
        void RefreshData()
        {
            // The list and count are reset before the null check, so a page with no data shows an
            // empty list and a count of zero.
            ListViewGoods.ItemsSource = null;
            footerCount.Text =  "0";
            if (BalanceGoods == null) return;
            int count = 0;
            decimal total = 0;

            var items = new List<Classes.MyBalance.Item>();

            foreach (MyBalance.Item G in BalanceGoods)
            {
                // Index 0 is the all-groups entry, so at that index every item passes the group
                // test.
                if (GoodsGroup.SelectedItem.ToString().Equals(G.GroupName) || GoodsGroup.SelectedIndex == 0)
                {
                    var S = Search.Text;
                    // Contains is an ordinal, case-sensitive match against either the barcode or
                    // the goods name.
                    if (string.IsNullOrEmpty(S) || G.BarCode.Contains(S) || G.GoodsName.Contains(S))
                    {
                        items.Add(G);
                        total += G.Amount;
                        count++;
                    }
                }
            }
            ListViewGoods.ItemsSource = items;
            footerCount.Text = count.ToString();
            // N2 gives two decimals with group separators; for example, 1234.5 becomes 1,234.50
            // under an English culture.
            footerTotal.Text = total.ToString("N2");
        }

        private void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            if (!Loaded) return;
            // The new title is saved, then read back to choose the tab; each list loads only while
            // its source is still null, so later visits do not fetch again.
            Instance.PropSave("MyPageTab", ((MyPage)sender).CurrentPage.Title);
            switch (Instance.PropRead("MyPageTab"))
            {
                case "ზოგადი":
                    CurrentPage = TabGeneral;
                    break;
                case "ჩემი ნაშთი":
                    CurrentPage = TabMySaldo;
                    if (ListViewGoods.ItemsSource == null) LoadBalanceGoods();
                    break;
                case "გეგმები":
                    CurrentPage = TabTargets;
                    if (ListViewTargets.ItemsSource == null) LoadTargets();
                    break;
            }
        }

        private async void conCopy_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem;
            if (menuitem == null) return;
            // The binding context is one of the pairs built in LoadGeneralInfo, and it is copied
            // as "Key: Value".
            var pair = (KeyValuePair<string, string>)menuitem.BindingContext;
            try
            {
                string text = $"{pair.Key}: {pair.Value}";
                await Xamarin.Essentials.Clipboard.SetTextAsync(text);
            }
            catch (Exception ex)
            {
                await Instance.Error(ex.Message);
            }
           
        }
    }
}
