/*
 * Lists the buy points held in Instance.xBuyPoints, filtered by the search text and the visit-day
 * switch, and keeps the row count and Saldo total in the footer current. Tapping a row, or its
 * check action, stores the row in Instance.SelectedBuyPoint and closes this modal page so the
 * caller can read the choice. The other row actions place a call, open the row's website, or push
 * a view or customer page. The switch state is saved with PropSave and read back in the
 * constructor, so the filter survives between visits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANTADEX.Pages
{
    public partial class BuyPoints : ContentPage
    {
        /// <summary>
        /// Holds the Customer page opened by conAdd_Clicked, whose Completed event closes this
        /// page.
        /// </summary>
        Customer pCustomer = null;

        public BuyPoints()
        {
            InitializeComponent();

            // A missing or unparsable saved value throws inside Convert.ToBoolean and is
            // swallowed, so the switch keeps its default state.
            try { VisitDay.IsToggled = Convert.ToBoolean(Instance.PropRead("VisitDay")); } catch { }

            BindData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindData();
        }
        async void ListViewB_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Instance.SelectedBuyPoint = (Classes.MyBuyPoints.Item)e.Item;
            await Task.Delay(500);
            await Navigation.PopModalAsync();
        }
        void BindData()
        {
            string tempSearch = string.Empty;
            // A null search text counts as empty, so every row passes the text test.
            if (Search.Text == null) tempSearch = string.Empty;
            else tempSearch = Search.Text;

            List<Classes.MyBuyPoints.Item> tempList = new List<Classes.MyBuyPoints.Item>();

            foreach (Classes.MyBuyPoints.Item row in Instance.xBuyPoints)
            {
                // Case-sensitive substring match on any of four fields; for example, the search
                // "12" keeps a row whose BCode is "A123".
                if (string.IsNullOrEmpty(tempSearch) || row.BCode.Contains(tempSearch) || row.BName.Contains(tempSearch) || row.BAddress.Contains(tempSearch) || row.Category.Contains(tempSearch))
                {
                    // The visit-day filter applies after the text match: with the switch on, only
                    // rows whose VisitDay is true are kept.
                    if (VisitDay.IsToggled)
                    {
                        if (row.VisitDay) tempList.Add(row);
                    }
                    else tempList.Add(row);
                }
            }
            stackVisits.IsVisible = true;
            ListViewB.ItemsSource = tempList;
            // SetTotals reads the ItemsSource just assigned, so the footer describes the filtered
            // rows.
            SetTotals();
        }
        void SetTotals()
        {
            decimal SumSaldo = default(decimal);
            int Rows = 0;

            // An empty list gives "0" and "0.00"; rows with Saldo 1.5 and 2.25 give "2" and "3.75"
            // under the current culture's format.
            foreach (Classes.MyBuyPoints.Item line in ListViewB.ItemsSource)
            {
                SumSaldo += line.Saldo;
                Rows++;
            }
            footerCount.Text = Rows.ToString("N0");
            footerTotal.Text = SumSaldo.ToString("N2");
        }

        async void Customer_Completed(object sender, EventArgs e)
        {
            // Runs when the pushed Customer page reports completion; shows a message, then closes
            // this page as well.
            await Instance.Show("ოპერაცია დასრულდა წარმატებით!");
            await Navigation.PopModalAsync();
        }
        void conCall_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem;
            if (menuitem == null) return;

            var item = menuitem.BindingContext as Classes.MyBuyPoints.Item;
            if (item == null) return;

            Instance.CallTo(item.Phone);
        }
        async void conAdd_Clicked(object sender, EventArgs e)
        {
            // Reads the pressed row, as the other row actions do.
            int bID = ((Classes.MyBuyPoints.Item)((MenuItem)sender).BindingContext).BuyPointID;
            pCustomer = new Customer();
            // Subscribing before the push lets the customer page's completion reach this page.
            pCustomer.Completed += Customer_Completed;
            await Navigation.PushModalAsync(pCustomer);
        }
        async void conView_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem;
            if (menuitem == null) return;
            Instance.SelectedBuyPoint = (Classes.MyBuyPoints.Item)menuitem.BindingContext;

            var item = menuitem.BindingContext as Classes.MyBuyPoints.Item;

            int bID = item.BuyPointID;
            // A row with ID zero opens no view page.
            if (bID == 0) return;

            BuyPointView pBuyPoint = new BuyPointView(bID);
            await Navigation.PushModalAsync(pBuyPoint);
        }
        async void conCheck_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem;
            if (menuitem == null) return;
            // Works like tapping a row: the selection is stored, then the page closes.
            Instance.SelectedBuyPoint = (Classes.MyBuyPoints.Item)menuitem.BindingContext;
            await Navigation.PopModalAsync();
        }
        async void conSite_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem;
            if (menuitem == null) return;

            var row = (Classes.MyBuyPoints.Item)menuitem.BindingContext;
            // A null or empty website shows an error message instead of opening a link.
            if (string.IsNullOrEmpty(row.WebSite))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
            }
            else
            {
                Instance.GoToUrl(row.WebSite);
            }
        }

        void VisitDay_Toggled(object sender, ToggledEventArgs e)
        {
            // Stored as "True" or "False", which Convert.ToBoolean in the constructor reads back.
            Instance.PropSave("VisitDay", VisitDay.IsToggled.ToString());
            BindData();
        }
    }
}
