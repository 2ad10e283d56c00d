/*
 * Runs the order screen for one restaurant table. It browses the menu in Instance.xMenu as
 * category, group and item tiles, keeps the order's rows in a RestOrder, and lets the user add
 * rows, change quantities, and set the discount, customer or table. It then saves, closes, cancels
 * or prints the order through clsResult server commands. Rows created here carry isNew, and only
 * those rows are sent by Save and printed per category by PrintOrders. Values pass to and from
 * popups through the shared Instance.xTemp dictionary, which each caller clears and fills just
 * before opening a popup and reads just after it confirms. Receipts are built as fixed-width text
 * lines with ESC/POS codes and sent over TCP to a hall printer, or shown in a preview popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestTable : ContentPage
    {
        /// <summary>
        /// The table being served; its ID, N, CustAccID and Customer are changed in place by table
        /// change and customer selection, and Save reads them.
        /// </summary>
        LANTADEX.Classes.RestTables.Item myTable = null;
        /// <summary>
        /// The order loaded in GetOrder; every menu tap, quantity edit and discount change alters
        /// its Rows or Sale in place.
        /// </summary>
        LANTADEX.Classes.RestOrder myOrder = null;
        /// <summary>
        /// Last known page size, compared in OnSizeAllocated; both start at 0.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// HeaderID 0 means the table has no saved order yet, so changing table stays disabled
        /// until one exists.
        /// </summary>
        public RestTable(LANTADEX.Classes.RestTables.Item t)
        {
            InitializeComponent();
            myTable = t;
            Title = myTable.Caption;
            btnChange.IsEnabled = myTable.HeaderID != 0;
            // When UIL is 1, English labels replace the button and caption texts; any other value
            // keeps the texts the XAML gives.
            if (Instance.User.UIL == 1)
            {
                btnCancel.Text = "Cancel";
                btnCancelOrder.Text = "Cancel Order";
                btnChange.Text = "Change Table";
                btnCloseOrder.Text = "Commit Order";
                btnPrint.Text = "Print";
                btnSave.Text = "Save";
                btnMenu.Text = "Menu";
                btnDiscount.Text = "Discount";
                lblDiscountC.Text = "Discount: ";
                lblTotalC.Text = "Total: ";
                lblRESpC.Text = "Service fee";
            }
            // GetCategories is async void, so the constructor does not wait for it; GetOrder can
            // run before an awaited error from GetCategories completes.
            GetCategories();
            GetOrder();
        }

        /// <summary>
        /// Resets the menu to its top level: it clears the breadcrumb buttons and tiles, then adds
        /// one tile per distinct category name in menu order.
        /// </summary>
        async void GetCategories()
        {
            btnCat.Text = String.Empty;
            btnGroup.Text = String.Empty;
            btnMenu.IsVisible = false;
            btnCat.IsVisible = false;
            btnGroup.IsVisible = false;
            flexMenu.Children.Clear();

            // Without a menu for the hall, an error is shown and the order frame is hidden instead
            // of building tiles.
            if (Instance.xMenu == null)
            {
                await Instance.Error("მითითებული დარბაზისთვის არ არის რეგისტრირებული შესაბამისი მენიუ");
                frameOrder.IsVisible = false;
                return;
            }

            // Tracks names already added, so a category shared by many menu items gets one tile;
            // for items in categories A, B, A the tiles are A, B.
            List<String> Categories = new List<String>();
            foreach (LANTADEX.Classes.RestMenu.Item m in Instance.xMenu)
            {
                if (!Categories.Contains(m.CategoryName))
                {
                    Categories.Add(m.CategoryName);
                    AddCategory(m.CategoryName);
                }
            }
        }


        /// <summary>
        /// Second menu level: shows the category breadcrumb and one tile per distinct group name
        /// inside catName, in menu order.
        /// </summary>
        private void GetGroups(String catName)
        {
            btnCat.Text = catName;
            btnMenu.IsVisible = true;
            btnCat.IsVisible = true;
            flexMenu.Children.Clear();

            List<String> d = new List<String>();
            foreach (LANTADEX.Classes.RestMenu.Item g in Instance.xMenu)
            {
                // Group names are de-duplicated within the chosen category only, so the same group
                // name under another category is not affected.
                if (g.CategoryName.Equals(catName) && !d.Contains(g.GroupName))
                {
                    d.Add(g.GroupName);
                    AddGroup(catName, g.GroupName);
                }
            }
        }

        /// <summary>
        /// Third menu level: shows both breadcrumbs and one item tile for each menu item matching
        /// both the category and group names.
        /// </summary>
        private void GetGoods(String catName, String groupName)
        {
            btnCat.Text = catName;
            btnGroup.Text = groupName;
            btnCat.IsVisible = true;
            btnGroup.IsVisible = true;
            flexMenu.Children.Clear();

            foreach (LANTADEX.Classes.RestMenu.Item g in Instance.xMenu)
            {
                if (g.GroupName.Equals(groupName) && g.CategoryName.Equals(catName))
                {
                    AddGoods(g);
                }
            }
        }

        /// <summary>
        /// Always replaces myOrder with a freshly loaded order for the table's HeaderID; an order
        /// with no rows skips ReDrawOrder, so totals and lists are not bound.
        /// </summary>
        private void GetOrder()
        {

            myOrder = new LANTADEX.Classes.RestOrder();
            myOrder.GetData(myTable.HeaderID);
            if (myOrder.Rows.Count == 0)
                return;

            ReDrawOrder();
        }

        /// <summary>
        /// Rebinds every order view from myOrder. It is called after each change to rows, discount
        /// or customer, because the lists and totals are not updated any other way.
        /// </summary>
        private void ReDrawOrder()
        {
            // Trim drops the spacing when Customer is empty, so a table with no customer shows
            // only its caption.
            Title = (this.myTable.Caption + "   " + this.myTable.Customer).Trim();
            try
            {
                // Any exception from DocNote() is swallowed, and the note keeps its previous text.
                DocNote.Text = this.myOrder.DocNote();

            }
            catch
            {
                ;
            }
            frameOrder.IsVisible = myOrder.Rows.Count == 0 ? false : true;
            DocNote.IsVisible = !String.IsNullOrEmpty(DocNote.Text);
            // The header list holds one empty Item, only so that listHeader renders its template
            // once as a column header row.
            List<LANTADEX.Classes.RestOrder.Item> Header = new List<LANTADEX.Classes.RestOrder.Item>();
            Header.Add(new LANTADEX.Classes.RestOrder.Item());
            listHeader.ItemsSource = Header;

            // A new list from Goods() is assigned each time, so the list view picks up added rows
            // and changed quantities.
            listOrder.ItemsSource = myOrder.Goods();

            lblTotal.Text = myOrder.Total().ToString("N2");
            // The fee row is only ever made visible here; the discount row hides again when the
            // discount drops to 0.
            if (myOrder.RESp() > 0)
            {
                lblRESp.Text = myOrder.RESp().ToString("N2");
                stackPESp.IsVisible = true;
            }

            // The discount row follows Sale, the percentage, while its label shows the amount
            // Discount() returns.
            if (myOrder.Sale > 0)
            {
                lblDiscount.Text = myOrder.Discount().ToString("N2");
                stackDiscount.IsVisible = true;
            }
            else stackDiscount.IsVisible = false;
        }


        /// <summary>
        /// Builds a blue category tile; tapping it opens that category's groups through GetGroups.
        /// </summary>
        private void AddCategory(String catName)
        {
            Frame frm = new Frame();
            TapGestureRecognizer t1 = new TapGestureRecognizer();
            // The lambda captures catName, so each tile opens its own category.
            t1.Tapped += (s, e) => {
                GetGroups(catName);
            };
            frm.GestureRecognizers.Add(t1);
            frm.WidthRequest = 160;
            frm.HeightRequest = 40;
            frm.Margin = (5);
            frm.BorderColor = Color.Blue;
            flexMenu.Children.Add(frm);

            StackLayout st = new StackLayout();
            frm.Content = st;
            st.VerticalOptions = LayoutOptions.CenterAndExpand;

            st.Children.Add(new Label()
            {
                Text = catName,
                HorizontalTextAlignment = TextAlignment.Center
            });
        }

        /// <summary>
        /// Builds a green group tile; tapping it opens the goods of that category and group through
        /// GetGoods.
        /// </summary>
        private void AddGroup(String catName, String groupName)
        {
            Frame frm = new Frame();
            TapGestureRecognizer t1 = new TapGestureRecognizer();
            t1.Tapped += (s, e) => {
                GetGoods(catName, groupName);
            };
            frm.GestureRecognizers.Add(t1);
            frm.WidthRequest = 160;
            frm.HeightRequest = 40;
            frm.Margin = (5);
            frm.BorderColor = Color.Green;
            flexMenu.Children.Add(frm);

            StackLayout st = new StackLayout();
            frm.Content = st;
            st.VerticalOptions = LayoutOptions.CenterAndExpand;

            st.Children.Add(new Label()
            {
                Text = groupName,
                HorizontalTextAlignment = TextAlignment.Center
            });
        }

        /// <summary>
        /// Builds an item tile whose tap adds one unit of the item to the order. The tile shows
        /// name, photo, ordered quantity and price.
        /// </summary>
        private void AddGoods(LANTADEX.Classes.RestMenu.Item g)
        {
            Frame frm = new Frame();
            TapGestureRecognizer t1 = new TapGestureRecognizer();
            t1.Tapped += (s, e) =>
            {
                // Only an unsaved row (isNew) of the same goods is incremented; saved rows are
                // left alone, so a second tap after saving starts a new row.
                foreach (LANTADEX.Classes.RestOrder.Item y in this.myOrder.Rows)
                {
                    if (y.GoodsAccID == g.GoodsAccID && y.isNew)
                    {
                        // Example: a new row with Quantity 2 and Price 3.50 becomes Quantity 3 and
                        // Amount 10.50.
                        y.Quantity += 1;
                        y.Amount = y.Quantity * y.Price;
                        ReDrawOrder();
                        return;
                    }
                }

                // No new row for this goods exists yet, so a one-unit row is created and flagged
                // isNew so that Save sends it.
                LANTADEX.Classes.RestOrder.Item it = new LANTADEX.Classes.RestOrder.Item();
                it.CategoryName = g.CategoryName;
                it.GoodsAccID = g.GoodsAccID;
                it.GoodsName = g.GoodsName;
                it.Quantity = 1;
                it.Price = g.Price;
                it.Amount = g.Price;
                it.isNew = true;

                this.myOrder.Rows.Add(it);
                // Saving is enabled only when a new row is added; incrementing an existing new row
                // leaves the button as it is.
                this.btnSave.IsEnabled = true;
                ReDrawOrder();
            };

            frm.GestureRecognizers.Add(t1);
            frm.WidthRequest = 200;
            frm.HeightRequest = 160;
            frm.Margin = (5);
            frm.Padding = (0);
            frm.BorderColor = Color.Black;
            flexMenu.Children.Add(frm);

            StackLayout st = new StackLayout();
            frm.Content = st;

            st.VerticalOptions = LayoutOptions.StartAndExpand;

            st.Children.Add(new Label()
            {
                Text = g.GoodsName,
                HorizontalTextAlignment = TextAlignment.Center
            });

            st.Children.Add(new Image() { Aspect = Aspect.AspectFit, Source = g.Photo(), HeightRequest = 100 });

            StackLayout st2 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness() { Left = 7, Right = 7 }
            };

            // The ordered-quantity text is computed when the tile is built, so it reflects the
            // rows at that moment.
            st2.Children.Add(new Label()
            {
                Text = this.orderedQuantityString(g),
                TextColor = Color.DarkBlue,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            st2.Children.Add(new Label()
            {
                Text = g.PriceString,
                HorizontalOptions = LayoutOptions.End
            });

            st.Children.Add(st2);
        }

        /// <summary>
        /// The breadcrumb buttons step back up the menu: Menu goes to categories, the category
        /// button to its groups, the group button to its goods.
        /// </summary>
        void btnMenu_Clicked(object sender, EventArgs e)
        {
            GetCategories();
        }

        void btnCat_Clicked(object sender, EventArgs e)
        {
            GetGroups(btnCat.Text);
        }

        void btnGroup_Clicked(object sender, EventArgs e)
        {
            GetGoods(btnCat.Text, btnGroup.Text);
        }

        /// <summary>
        /// Sums Quantity over all rows of this goods, both saved and new, and appends the unit
        /// name; zero or a negative sum gives an empty label.
        /// </summary>
        string orderedQuantityString(LANTADEX.Classes.RestMenu.Item g)
        {
            Decimal quantity = 0;
            foreach (LANTADEX.Classes.RestOrder.Item y in this.myOrder.Rows)
            {
                if(y.GoodsAccID == g.GoodsAccID)
                    quantity += y.Quantity;
            }
            if (quantity <= 0)
                return string.Empty;
            // The format "0.###" drops trailing zeros and keeps up to three decimals; for example
            // 2 + 1.5 gives "3.5" followed by the unit.
            return String.Format("{0} {1}", quantity.ToString("0.###"), g.UnitName);
        }



        /// <summary>
        /// Lays out the page side by side in landscape and stacked in portrait, giving the order
        /// frame a third of the long side.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width != width || this.height != height)
            {
                // The other direction's size request is reset, so a rotation leaves no stale size.
                if (width > height)
                {
                    // Example: a 1200 by 800 page gets a horizontal stack with the order frame 400
                    // wide.
                    stackMain.Orientation = StackOrientation.Horizontal;
                    frameOrder.WidthRequest = width / 3;
                    frameOrder.HeightRequest = -1;
                }
                else
                {
                    stackMain.Orientation = StackOrientation.Vertical;
                    frameOrder.HeightRequest = height / 3;
                    frameOrder.WidthRequest = -1;
                }
            }
        }

        /// <summary>
        /// The button is disabled first so a second tap cannot save again while the request runs;
        /// it is re-enabled only if saving fails.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            this.btnSave.IsEnabled = false;
            Boolean result = await Save();
            if (result)
            {
                // PrintOrders runs before leaving the page and relies on the rows still being
                // flagged isNew in memory, which selects only the goods just saved.
                PrintOrders();
                await Navigation.PopAsync();
            }
            else
            {
                this.btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Leaves the page without saving. Confirmation is asked only when at least one unsaved
        /// (isNew) row exists; otherwise it pops straight away.
        /// </summary>
        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            Boolean edited = false;
            Boolean answer = true;

            foreach (LANTADEX.Classes.RestOrder.Item i in this.myOrder.Goods())
            {
                if (i.isNew)
                {
                    edited = true;
                    break;
                }
            }

            if (edited)
                answer = await Instance.Ask("ნამდვილად გინდათ შენახვის გარეშე დაასრულოთ შეკვეთაზე მუშაობა?");

            if (answer)
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Passes hall ID, table ID and order header ID under keys H, T and D to the table info
        /// popup.
        /// </summary>
        private async void btnInfo_Clicked(object sender, EventArgs e)
        {
            Instance.xTemp.Clear();
            Instance.xTemp.Add("H", Instance.SelectedHall.ID.ToString());
            Instance.xTemp.Add("T", this.myTable.ID.ToString());
            Instance.xTemp.Add("D", this.myTable.HeaderID.ToString());
            await Popups.RestTableInfo.Confirm(Navigation);
        }

        /// <summary>
        /// Closes the order. The payment popup gets the total (A), the C flag and whether a
        /// customer is set (K). The order is then saved and closed on the server with the chosen
        /// pay type, and a final receipt is printed.
        /// </summary>
        private async void btnCloseOrder_Clicked(object sender, EventArgs e)
        {
            Instance.xTemp.Clear();
            Instance.xTemp.Add("A", myOrder.Total().ToString());
            Instance.xTemp.Add("C", Boolean.TrueString);
            Instance.xTemp.Add("K", (this.myTable.CustAccID > 0).ToString());
            var result = await LANTADEX.Popups.Payments.Confirm(Navigation);

            if (!result)
                return;

            // The order is saved first, so rows added here are on the server before it is closed;
            // a failed save stops the close.
            Boolean r = await Save();
            if (!r)
                return;

            string payType;
            // The payment popup leaves the chosen pay type under key P, and PrintDoc prints a
            // payment line for "0" or "1".
            Instance.xTemp.TryGetValue("P", out payType);
            Dictionary<String, String> list = new Dictionary<string, string>();
            list.Add("PayType", payType.ToString());
            clsResult R = clsResult.Object(enUrlCommand.CloseOrder, this.myOrder.HeaderID.ToString(), list).Result;

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }


            // The final receipt is printed only after the server confirms the close, and the page
            // is left afterwards.
            PrintDoc(payType, "საბოლოო ქვითარი");

            await Navigation.PopAsync();
        }

        /// <summary>
        /// After confirmation, cancels the order on the server by HeaderID and leaves the page; a
        /// server failure shows its message and keeps the page open.
        /// </summary>
        private async void btnCancelOrder_Clicked(object sender, EventArgs e)
        {
            Boolean result = await Instance.Ask("დარწმუნებული ხართ, რომ გინდათ მაგიდის გაუქმება?");

            if (!result)
                return;

            clsResult R = clsResult.Object(enUrlCommand.CancelOrder, this.myOrder.HeaderID.ToString()).Result;

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Picks another table in the hall browser (FormType forChange) and moves the order to it
        /// locally. Only myTable and the title change here; the move reaches the server when Save
        /// sends TableID.
        /// </summary>
        private async void btnChange_Clicked(object sender, EventArgs e)
        {
            Instance.xTemp.Clear();
            Instance.xTemp.Add("FormType", "forChange");
            var result = await LANTADEX.Popups.RestHallBrowse.Confirm(Navigation);

            if (!result)
                return;

            string tableN = "";
            string tableID = "";

            Instance.xTemp.TryGetValue("TableN", out tableN);
            Instance.xTemp.TryGetValue("TableID", out tableID);
            this.btnSave.IsEnabled = true;
            Title = "მაგიდა: " + tableN;
            // Convert.ToInt32 throws on a value that is not a whole number.
            this.myTable.ID = Convert.ToInt32(tableID);
            this.myTable.N = Convert.ToInt32(tableN);
        }

        /// <summary>
        /// For two specific OrgTaxID values a preliminary receipt is refused with an error;
        /// otherwise PrintDoc runs with no pay type, so no payment line is printed.
        /// </summary>
        private async void btnPrint_Clicked(object sender, EventArgs e)
        {
            if (Instance.User.OrgTaxID.Equals("400325359") || Instance.User.OrgTaxID.Equals("000000000X"))
            {
                await Instance.Error(new Exception("წინასწარი ქვითრის ბეჭდვა შეზღუდულია თქვენი ადმინისტრატორის მიერ !"));
            }
            else { PrintDoc(String.Empty, "წინასწარი ქვითარი"); }
        }

        /// <summary>
        /// Sets the order's discount percentage through the goods info popup (Step 5), prefilled
        /// with the current Sale. Users without AllowDiscount are stopped first.
        /// </summary>
        async void btnDiscount_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!Instance.User.AllowDiscount)
            {
                await Instance.Error("თქვენ არ გაქვთ ფასდაკლების გაკეთების უფლება");
                return;
            }

            Instance.xTemp.Clear();
            Instance.xTemp.Add("Step", "5");
            Instance.xTemp.Add("Caption", "ფასდაკლება %");
            Instance.xTemp.Add("Quantity", myOrder.Sale.ToString());
            var result = await Popups.RestGoodsInfo.Confirm(Navigation);

            if (!result)
                return;

            string newDiscountString = "";

            Instance.xTemp.TryGetValue("Quantity", out newDiscountString);

            int newDiscount = 0;

            try
            {
                // A non-integer entry throws and shows the message; an unchanged value returns
                // without enabling Save or redrawing.
                newDiscount = Convert.ToInt32(newDiscountString);

                if (newDiscount != myOrder.Sale)
                {
                    myOrder.Sale = newDiscount;
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                await Instance.Show(ex.Message);
                return;
            }
            this.btnSave.IsEnabled = true;
            ReDrawOrder();
        }

        /// <summary>
        /// Offers two actions for a tapped order row and compares the result with the same literal
        /// option texts; dismissing the sheet matches neither, so nothing happens.
        /// </summary>
        async void listOrder_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            string action = await DisplayActionSheet("აბა, რა გსურთ?", null, null, "რაოდენობის შეცვლა", "მაგიდაზე გადატანა");

            switch (action)
            {
                case "რაოდენობის შეცვლა":
                    EditQuantity((LANTADEX.Classes.RestOrder.Item)e.Item);
                    break;
                case "მაგიდაზე გადატანა":
                    MoveToTable((LANTADEX.Classes.RestOrder.Item)e.Item);
                    break;
            }
        }

        /// <summary>
        /// Moves one order row to another table on the server. The current table ID goes out under
        /// TableID with FormType forMove, and the popup puts the target table back under the same
        /// key.
        /// </summary>
        private async void MoveToTable(LANTADEX.Classes.RestOrder.Item it)
        {
            Instance.xTemp.Clear();
            Instance.xTemp.Add("TableID", this.myTable.ID.ToString());
            Instance.xTemp.Add("FormType", "forMove");
            var result = await Popups.RestHallBrowse.Confirm(Navigation);

            if (!result)
                return;

            string tableID = "";

            Instance.xTemp.TryGetValue("TableID", out tableID);

            Dictionary<string, string> list = new Dictionary<string, string>();
            list.Add("ItemID", it.ItemID.ToString());
            // The target table ID is the command argument and the row's ItemID goes in the
            // parameter list; on success the page is left, since the order changed on the server.
            clsResult R = clsResult.Object(enUrlCommand.MoveToTable, tableID, list).Result;

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Lets the user set the total quantity of a goods across all its rows, then applies the
        /// difference to the order as a delta.
        /// </summary>
        private async void EditQuantity(LANTADEX.Classes.RestOrder.Item it)
        {
            Decimal totalQuantity = 0;

            foreach (LANTADEX.Classes.RestOrder.Item y in this.myOrder.Goods())
            {
                if (y.GoodsAccID == it.GoodsAccID)
                    totalQuantity += y.Quantity;
            }

            Instance.xTemp.Clear();
            Instance.xTemp.Add("Step", "1");
            Instance.xTemp.Add("Caption", it.GoodsName);
            // The popup receives the total converted to a whole number, while the later comparison
            // uses the unrounded total.
            Instance.xTemp.Add("Quantity", Convert.ToInt32(totalQuantity).ToString());
            var result = await Popups.RestGoodsInfo.Confirm(Navigation);

            if (!result)
                return;

            string newQuantityString = "";

            Instance.xTemp.TryGetValue("Quantity", out newQuantityString);

            Decimal n = 0;
            Decimal newQuantity;

            try
            {
                newQuantity = Convert.ToDecimal(newQuantityString);

                if (newQuantity == totalQuantity)
                    return;
            }
            catch
            {
                return;
            }

            // n sums the same rows as totalQuantity, so newQuantity becomes the change. Example:
            // saved rows of 2 plus a new row of 1 give 3; entering 5 gives a delta of 2.
            foreach (LANTADEX.Classes.RestOrder.Item i in this.myOrder.Goods())
            {
                if (i.GoodsAccID == it.GoodsAccID)
                    n += i.Quantity;
            }

            newQuantity -= n;

            // Prefers an existing new row of the same goods, so the delta lands on an unsaved row
            // rather than altering a saved one.
            foreach (LANTADEX.Classes.RestOrder.Item i in this.myOrder.Rows)
            {
                if (i.GoodsAccID == it.GoodsAccID && i.isNew)
                {
                    it = i;
                    break;
                }
            }

            // With a new row, the delta is added to it; in the example the row goes from 1 to 3. A
            // decrease below zero is refused only for two specific OrgTaxID values.
            if (it.isNew)
            {
                if (Instance.User.OrgTaxID.Equals("400325359") || Instance.User.OrgTaxID.Equals("000000000X"))
                {
                    if (it.Quantity + newQuantity < 0)
                    {
                        await Instance.Error(new Exception("რაოდენობის შემცირება შეზღუდულია თქვენი ადმინისტრატორის მიერ !"));
                        return;
                    }
                }

                it.Quantity += newQuantity;
                it.Amount = it.Quantity * it.Price;
            }
            else
            {
                // With only saved rows, a separate new row holding the delta is added. For the
                // same two OrgTaxID values a negative delta is refused; otherwise a negative row
                // is added as a correction.
                if (Instance.User.OrgTaxID.Equals("400325359") || Instance.User.OrgTaxID.Equals("000000000X"))
                {
                    if (newQuantity < 0)
                    {
                        await Instance.Error(new Exception("რაოდენობის შემცირება შეზღუდულია თქვენი ადმინისტრატორის მიერ !"));
                        return;
                    }
                }

                LANTADEX.Classes.RestOrder.Item newIt = new LANTADEX.Classes.RestOrder.Item();

                newIt.GoodsAccID = it.GoodsAccID;
                newIt.GoodsName = it.GoodsName;
                newIt.CategoryName = it.CategoryName;
                newIt.Quantity = newQuantity;
                newIt.Price = it.Price;
                newIt.Amount = newQuantity * it.Price;
                newIt.isNew = true;
                this.myOrder.Rows.Add(newIt);
            }

            this.btnSave.IsEnabled = true;
            ReDrawOrder();
        }

        /// <summary>
        /// Builds the customer receipt from the order's goods, merged by GoodsAccID, and prints it
        /// on the hall's default printer; title heads the receipt and payType picks the payment
        /// line.
        /// </summary>
        private void PrintDoc(String payType, String title)
        {
            clsResult R = clsResult.Object(enUrlCommand.OrderPrint, this.myOrder.HeaderID.ToString()).Result;
            List<LANTADEX.Classes.RestOrderPrint.Item> g = new List<LANTADEX.Classes.RestOrderPrint.Item>();

            // Rows of the same goods are merged into one print line by summing quantities, keeping
            // the price of the first row met.
            foreach (LANTADEX.Classes.RestOrder.Item j in this.myOrder.Goods())
            {
                bool isExist = false;
                foreach (LANTADEX.Classes.RestOrderPrint.Item i in g)
                {
                    if (i.GoodsAccID == j.GoodsAccID)
                    {
                        i.Quantity += j.Quantity;
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                    g.Add(new LANTADEX.Classes.RestOrderPrint.Item() { GoodsAccID = j.GoodsAccID, GoodsName = j.GoodsName, Quantity = j.Quantity, Price = j.Price });
            }

            List<String> linesToPrint = new List<String>();

            // The column widths 30 + 5 + 6 + 7 add up to 48, the width of the dashed separator
            // line.
            String nam = "საქონელი".PadRight(30);
            String quantity = "რაოდ.".PadLeft(5);
            String price = "ფასი".PadLeft(6);
            String amount = "ჯამი".PadLeft(7);

            Decimal total = 0;
            Char sp = ' ';

            String line = "".PadLeft(48, '-');

            if (!String.IsNullOrEmpty(title))
            {
                linesToPrint.Add(title);
                linesToPrint.Add(String.Empty);
            }


            // ESC E 1 and ESC E 0 switch emphasised printing on and off around the organisation
            // name.
            linesToPrint.Add("\u001BE\x01" + Instance.User.OrgName + "\u001BE\x00");
            // ESC - 1 and ESC - 0 underline the receipt number, which is padded to seven digits:
            // HeaderID 42 prints as 0000042.
            linesToPrint.Add("ქვითარი: ".PadRight(10, sp) + "\x1B-\x01" + this.myOrder.HeaderID.ToString().PadLeft(7, '0') + "\x1B-\x00");
            linesToPrint.Add("მისამართი: ".PadRight(10, sp) + Instance.User.OrgAddress);
            linesToPrint.Add("თარიღი: ".PadRight(10, sp) + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            linesToPrint.Add("მიმტანი: ".PadRight(10, sp) + Instance.User.ManagerName);
            linesToPrint.Add(String.Empty);
            linesToPrint.Add(nam + quantity + price + amount);
            linesToPrint.Add(line);

            // The printed total is rebuilt from the merged lines, adds the service fee when the
            // hall's RESp is above 0, and subtracts the discount amount.
            foreach (LANTADEX.Classes.RestOrderPrint.Item i in g)
            {
                nam = i.GoodsName.PadRight(30, sp);
                quantity = i.QuantityString.PadLeft(5, sp);
                price = i.PriceString.PadLeft(6, sp);
                amount = i.AmountString.PadLeft(7, sp);
                linesToPrint.Add(nam + quantity + price + amount);
                total += i.Amount;
            }
            linesToPrint.Add(String.Empty);
            Decimal fee = 0;
            Decimal salepercent = 0;
            if (Instance.SelectedHall.RESp > 0)
            {
                fee = this.myOrder.RESp();
                linesToPrint.Add("მომსახურების საკომისიო: " + fee.ToString("N2"));
                total += fee;
            }
            if (this.myOrder.Discount() > 0)
            {
                salepercent = this.myOrder.Discount();
                linesToPrint.Add("ფასდაკლება: " + salepercent.ToString("N2"));
                total -= salepercent;
            }
            linesToPrint.Add("\u001BE\x01\x1B-\x01გადასახდელი თანხა: " + total.ToString("N2") + "\x1B-\x00\u001BE\x00");
            // Only pay types "0" and "1" add a payment line; an empty or other value prints none.
            switch (payType)
            {
                case "0":
                    linesToPrint.Add("ანგარიშსწორება: ნაღდი");
                    break;
                case "1":
                    linesToPrint.Add("ანგარიშსწორება: უნაღდო");
                    break;
            }


            this.Print(linesToPrint, null);
        }

        /// <summary>
        /// Sends each category's new rows to the hall printer assigned to that category. Categories
        /// are matched on their ToLatin form, both in the rows and in the printer's CatName.
        /// </summary>
        private void PrintOrders()
        {
            List<string> categories = new List<string>();
            foreach (LANTADEX.Classes.RestOrder.Item i in this.myOrder.Goods())
            {
                if (i.isNew)
                {
                    String c = Instance.ToLatin(i.CategoryName);
                    if (!categories.Contains(c))
                        categories.Add(Instance.ToLatin(c));
                }
            }

            foreach (String category in categories)
            {
                List<LANTADEX.Classes.RestOrder.Item> goods = new List<LANTADEX.Classes.RestOrder.Item>();
                foreach (LANTADEX.Classes.RestOrder.Item i in this.myOrder.Goods())
                {
                    if (i.isNew)
                    {
                        if (Instance.ToLatin(i.CategoryName) == category)
                            goods.Add(i);
                    }
                }

                // The first hall printer whose category maps to the same Latin text is used.
                LANTADEX.Classes.RestHalls.Printer curPrinter = Instance.SelectedHall.HallPrinters().FirstOrDefault(i => Instance.ToLatin(i.CatName) == category);

                // A category with no printer, or no printer address, is skipped; later categories
                // are still printed.
                if (curPrinter == null)
                    continue;

                if (String.IsNullOrEmpty(curPrinter.Address))
                    continue;

                this.PrintOrder(goods, curPrinter, String.Empty);

            }
        }

        /// <summary>
        /// Formats one kitchen ticket for a category: hall, category, table number with manager,
        /// time and one line per goods with its note, then sends it to the given printer. A null or
        /// empty list prints nothing.
        /// </summary>
        private void PrintOrder(List<LANTADEX.Classes.RestOrder.Item> goods, LANTADEX.Classes.RestHalls.Printer printer, String title)
        {
            if (goods == null)
                return;

            if (goods.Count() == 0)
                return;

            List<String> linesToPrint = new List<String>();

            Char sp = ' ';
            String line = "".PadLeft(48, '-');

            if (!String.IsNullOrEmpty(title))
            {
                linesToPrint.Add(title);
                linesToPrint.Add(String.Empty);
            }

            linesToPrint.Add("\u001BE\x01შეკვეთა\u001BE\x00");
            linesToPrint.Add("დარბაზი: ".PadRight(10, sp) + "\x1B-\x01" + Instance.SelectedHall.HallName + "\x1B-\x00");
            // The category is taken from the first row, since all rows passed in by PrintOrders
            // share one category.
            linesToPrint.Add(goods.FirstOrDefault().CategoryName);
            linesToPrint.Add(String.Empty);
            linesToPrint.Add("მაგიდა: ".PadRight(10, sp) + "\x1B-\x01" + this.myTable.N.ToString() + " " + Instance.User.ManagerName + "\x1B-\x00");
            linesToPrint.Add("თარიღი: ".PadRight(10, sp) + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            linesToPrint.Add(String.Empty);
            linesToPrint.Add("დასახელება".PadLeft(3, sp) + "რაოდ".PadLeft(5, sp));
            linesToPrint.Add(line);

            foreach (LANTADEX.Classes.RestOrder.Item g in goods)
            {
                // Name padded to 43 plus quantity padded to 5 fills the 48-character line width.
                linesToPrint.Add(g.GoodsName.PadRight(43, sp) + g.QuantityString.PadRight(5, sp));
                if (!String.IsNullOrEmpty(g.Note))
                {
                    linesToPrint.Add("\u001B4\x01" + g.Note + "\u001B4\x00");
                }
                linesToPrint.Add(line);
            }

            this.Print(linesToPrint, printer);
        }

        /// <summary>
        /// Sends text lines to a printer: a null printer falls back to the hall default, and with
        /// no default nothing is printed. The address PrintPreview shows the lines in a popup
        /// instead of printing.
        /// </summary>
        async private void Print(List<String> linesToPrint, LANTADEX.Classes.RestHalls.Printer printer)
        {

            if (printer == null)
                printer = Instance.SelectedHall.DefaultPrinter();
            if (printer == null)
                return;


            if (printer.Address.Equals("PrintPreview"))
            {
                // Preview lines go into xTemp under keys "1", "2", and so on in print order,
                // replacing whatever was there.
                Int32 lnId = 0;
                Instance.xTemp.Clear();

                foreach (string ln in linesToPrint)
                {
                    Instance.xTemp.Add((++lnId).ToString(), ln);
                }

                await LANTADEX.Popups.PrintPreview.Confirm(Navigation);
                return;
            }

            // The printer address is pinged before connecting; a failed ping or an exception shows
            // an error and stops printing.
            try
            {
                Ping ping = new Ping();
                Int32 successes = 0;
                // Only one ping is sent; the three checks test the same reply, so successes is
                // either 0 or 3.
                PingReply reply = ping.Send(printer.Address);

                if (reply.Status.ToString().Equals("Success"))
                    successes++;

                if (reply.Status.ToString().Equals("Success"))
                    successes++;

                if (reply.Status.ToString().Equals("Success"))
                    successes++;

                if (successes == 0)
                    throw new Exception("ვერ ხერხხდება პრინტრის ინიციალიზაცია");
            }
            catch (Exception E)
            {
                await Instance.Error(E.Message);
                return;
            }

            // SendTimeout limits how long the send may block, 1500 milliseconds.
            Socket pSocket = new Socket(SocketType.Stream, ProtocolType.IP);
            pSocket.SendTimeout = 1500;
            // A refused connection or a failed send shows the error; the socket is closed either
            // way.
            try
            {
                pSocket.Connect(printer.Address, printer.Port);
                List<byte> outputList = new List<byte>();

                foreach (String txt in linesToPrint)
                {
                    // Each line is converted by ToLatin, encoded as UTF-8 and ended with a line
                    // feed (0x0A).
                    outputList.AddRange(Encoding.UTF8.GetBytes(Instance.ToLatin(txt)));
                    outputList.Add(0x0A);
                }

                // Five extra line feeds advance the paper past the last line before the cut.
                outputList.Add(0x0A);
                outputList.Add(0x0A);
                outputList.Add(0x0A);
                outputList.Add(0x0A);
                outputList.Add(0x0A);

                string GS = Convert.ToString((char)(29));
                string ESC = Convert.ToString((char)(27));
                string COMMAND = "";
                // ESC @ resets the printer, then GS V 1 asks it to cut the paper.
                COMMAND = ESC + "@";
                COMMAND = COMMAND + GS + "V" + (char)(1);

                outputList.AddRange(Encoding.UTF8.GetBytes(COMMAND));
                pSocket.Send(outputList.ToArray());
            }
            catch (Exception E)
            {
                await Instance.Error(E.Message);
            }
            finally
            {
                pSocket.Close();
            }
        }

        /// <summary>
        /// Sends the order header and its unsaved rows to the server with SaveOrder, showing any
        /// failure; returns true only on success. btnSave and btnCloseOrder depend on this result.
        /// </summary>
        async System.Threading.Tasks.Task<Boolean> Save()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            list.Add("HeaderID", this.myOrder.HeaderID.ToString());
            list.Add("AccountA", this.myTable.CustAccID.ToString());
            list.Add("TableID", this.myTable.ID.ToString());
            list.Add("Sale", this.myOrder.Sale.ToString());
            list.Add("Costs", "0");
            list.Add("Amount", myOrder.Total().ToString());
            list.Add("Contents", String.Format("რეალიზაცია: მაგიდა {0} {1}", this.myTable.N, Instance.User.ManagerName));
            list.Add("RESpAmount", this.myOrder.RESp().ToString());
            list.Add("StatusB", "0");
            list.Add("Note", "");
            string _Goods = String.Empty;
            // Only new rows with a non-zero quantity are sent, each wrapped in {{I}} tags with
            // goods ID, quantity and the price under both M and P. Saved rows are not sent again.
            foreach (LANTADEX.Classes.RestOrder.Item g in this.myOrder.Goods())
            {
                if (g.Quantity != 0 && g.isNew)
                {
                    _Goods += "{{I}}";
                    _Goods += "{{G}}" + g.GoodsAccID.ToString() + "{{/G}}";
                    _Goods += "{{Q}}" + g.Quantity.ToString() + "{{/Q}}";
                    _Goods += "{{M}}" + g.Price.ToString() + "{{/M}}";
                    _Goods += "{{P}}" + g.Price.ToString() + "{{/P}}";
                    _Goods += "{{U}}" + 0.ToString() + "{{/U}}";
                    _Goods += "{{N}}" + String.Empty + "{{/N}}";
                    _Goods += "{{/I}}";
                }
            }
            list.Add("Goods", _Goods);

            try
            {
                // The call waits on Result, so the page blocks until the server answers; a thrown
                // error is caught and reported as a failed save.
                clsResult R = clsResult.Object(enUrlCommand.SaveOrder, this.myOrder.HeaderID.ToString(), list).Result;

                if (!R.Successed)
                {
                    await Instance.Error(R.Message);
                    return false;
                }

                return true;
            }
            catch (Exception E)
            {
                await Instance.Error(E);
                return false;
            }
        }

        /// <summary>
        /// Sets the table's customer from the customers popup. An ID that cannot be read as an
        /// integer clears the customer to 0 and an empty name instead of failing.
        /// </summary>
        async void btnCustomer_Clicked(object sender, EventArgs e)
        {
            var result = await Popups.Customers.Confirm(Navigation);

            if (!result)
                return;

            string cID = "";
            string cName = "";

            try
            {
                Instance.xTemp.TryGetValue("CustAccID", out cID);
                Instance.xTemp.TryGetValue("CustName", out cName);
                this.myTable.CustAccID = Convert.ToInt32(cID);
                this.myTable.Customer = cName;
            }
            catch
            {
                this.myTable.CustAccID = 0;
                this.myTable.Customer = String.Empty;
            }

            // The change is kept only locally until Save sends CustAccID as AccountA; ReDrawOrder
            // shows the new name in the title.
            this.btnSave.IsEnabled = true;
            ReDrawOrder();
        }

    }
}
