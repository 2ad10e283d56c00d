/*
 * Backs a page for creating or editing one sales document (sale, return, order) or recording a
 * payment for the selected buy point. Shared state lives on Instance: SelectedBuyPoint and
 * DocGoods are set by the constructors, rebound in OnAppearing, and edited here and by the modal
 * Goods and BuyPoints pages. Saving either posts a payment (MakePay) or packs the header fields
 * and goods into a dictionary for clsResult.Object (MakeDoc). Operators on a sale can instead fold
 * the page state into a DocEdit and leave without saving. SetTotals recomputes the footer after
 * every change to the goods list or pay type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Document : ContentPage
    {
        /// <summary>
        /// Stays null for a new document, which makes MakeDoc send DocID "0"; it holds the edited
        /// or folded document otherwise.
        /// </summary>
        DocEdit docObject = null;
        enDocType DocType = enDocType.None;

        /// <summary>
        /// Clears the shared goods list so a new document starts empty; the selected buy point is
        /// left as it was.
        /// </summary>
        public Document(enDocType docType)
        {
            Instance.DocGoods = null;
            InitDoc(docType);
        }

        /// <summary>
        /// Reopens a DocEdit: its buy point and goods go into Instance before InitDoc, and the
        /// controls are filled only after InitDoc, because InitDoc runs InitializeComponent and
        /// builds the picker lists.
        /// </summary>
        public Document(DocEdit d)
        {
            docObject = d;
            Instance.SelectedBuyPoint = d.BuyPoint;
            Instance.DocGoods = d.DocGoods;
            InitDoc(d.DocTypeID);

            iNote.Text = d.Note;
            Delivery.Date = Convert.ToDateTime(d.Delivery);

            // Finds the picker index whose DicItem.ID equals the stored ID; if none matches, the
            // picker keeps the selection InitDoc gave it.
            int i = 0;
            // ItemsSource is null when InitDoc loaded no pay types, as for a Return, so the search
            // is skipped.
            if (PayTypeID.ItemsSource != null)
            {
                foreach (DicItem it in PayTypeID.ItemsSource)
                {
                    if (it.ID == d.PayTypeID)
                    {
                        PayTypeID.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }

            if (ReturnReason.ItemsSource != null)
            {
                i = 0;
                foreach (DicItem it in ReturnReason.ItemsSource)
                {
                    if (it.ID == d.ReturnReasonID)
                    {
                        ReturnReason.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }
        }

        // დოკუმენტის თვისებების დაყენება
        private void InitDoc(enDocType docType)
        {
            InitializeComponent();
            DocType = docType;

            // Delivery dates before today cannot be picked.
            Delivery.MinimumDate = DateTime.Now;

            string title = string.Empty;
            // The fold toolbar item exists only for operators on a sale, so btnMinimize_Clicked
            // can rely on the pay type picker being filled.
            if (docType == enDocType.Sale && Instance.UserType == enUserType.Operator)
            {

                ToolbarItem tb = new ToolbarItem()
                {
                    Text = "ჩაკეცვა",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                tb.Clicked += btnMinimize_Clicked;

                tb.IconImageSource = ImageSource.FromUri(new Uri("https://cdn.example/content/xamarin/minimize.png"));

                this.ToolbarItems.Add(tb);
            }

            // Payment documents carry no goods, so they get no goods button.
            if (DocType != enDocType.Payment)
            {
                ToolbarItem tb = new ToolbarItem()
                {
                    Text = "საქონელი",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };
                tb.Clicked += btnShowGoods_Clicked;

                tb.IconImageSource = ImageSource.FromUri(new Uri("https://cdn.example/content/xamarin/new.png"));

                this.ToolbarItems.Add(tb);

            }

            switch (DocType)
            {
                case enDocType.None:
                    title = "უცნობი დოკუმენტის ტიპი";
                    break;

                case enDocType.Sale:
                    title = "რეალიზაიცა";
                    GetPayTypes();
                    if (Instance.UserType == enUserType.Operator) Delivery.IsVisible = true;
                    break;

                case enDocType.Return:
                    title = "დაბრუნება";
                    GetReturnReasons();
                    break;

                // Orders default to delivery tomorrow and always show the delivery date.
                case enDocType.Order:
                    title = "შეკვეთა";
                    Delivery.Date = DateTime.Now.AddDays(1);
                    Delivery.IsVisible = true;
                    GetPayTypes();
                    break;

                // A payment swaps the goods list and footer for the amount entry and focuses it.
                case enDocType.Payment:
                    title = "გადახდა X";
                    frmGoods.IsVisible = false;
                    frmDocFooter.IsVisible = false;
                    stackPayment.IsVisible = true;
                    Amount.Focus();
                    break;
            }

            this.Title = title;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {

                // A one-item list lets the ListView show the current buy point; it is rebuilt on
                // every appearance, so a buy point picked on a modal page shows up on return.
                List<MyBuyPoints.Item> BL = new List<MyBuyPoints.Item>();
                BL.Add(Instance.SelectedBuyPoint);
                ListViewB.ItemsSource = BL;

                // ID 0 marks "no buy point chosen"; only a real one gets the fixed row height.
                if (Instance.SelectedBuyPoint.BuyPointID != 0)
                {
                    ListViewB.HeightRequest = 55;
                }

                // Clearing first makes the ListView refresh even when DocGoods is the same list
                // object as before, since assigning an equal value raises no change.
                ListViewG.ItemsSource = null;
                ListViewG.ItemsSource = Instance.DocGoods;
                SetTotals();


            }
            catch (Exception ex)
            {
                await Instance.Error(ex);
            }

        }

        /// <summary>
        /// Opens the buy point picker when the document has no goods yet, or when it has goods but
        /// no real buy point; once goods exist and a buy point is set, the buy point can't be
        /// changed here.
        /// </summary>
        async void ListViewB_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (Instance.DocGoods == null || Instance.DocGoods.Count == 0)
            {

            }
            else
            {
                if (Instance.SelectedBuyPoint == null || Instance.SelectedBuyPoint.BuyPointID == 0)
                {
                }
                else return;
            }

            BuyPoints p = new BuyPoints();
            await Navigation.PushModalAsync(p);
        }

        void ListViewG_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var t = (MyGoods.Item)e.Item;
            if (t == null) return;

            GoodsView gw = new GoodsView(t.BarCode);
            Navigation.PushAsync(gw);
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // The button is disabled to block double saves; every failure path in MakeDoc and
            // MakePay turns it back on, and success leaves the page.
            btnSave.IsEnabled = false;

            if (DocType == enDocType.Payment)
            {
                // MakePay is not awaited; it handles its own errors and re-enables the button
                // itself.
                MakePay();
                return;
            }

            try
            {
                await MakeDoc();
            }
            catch (Exception ex)
            {
                await Instance.Error(ex.Message);
                btnSave.IsEnabled = true;
            }


           
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            bool answer = await Instance.Ask("ნამდვილად გინდათ შენახვის გარეშე დაასრულოთ დოკუმენტზე მუშაობა?");
            if (!answer) return;
            await this.Navigation.PopAsync();
        }

        private async void btnShowGoods_Clicked(object sender, EventArgs e)
        {
            try
            {

                // Goods can only be chosen after a buy point is set, so the buy point picker is
                // opened instead.
                if (Instance.SelectedBuyPoint.BuyPointID == 0)
                {
                    await Instance.Show("ჯერ უნდა აირჩიოთ სავაჭრო წერტილი");

                    BuyPoints b = new BuyPoints();
                    await Navigation.PushModalAsync(b);
                    return;
                }

                Goods i = new Goods(DocType);
                await Navigation.PushModalAsync(i);

            }
            catch (Exception ex)
            {
                await Instance.Error(ex);
            }

        }

        private async void btnMinimize_Clicked(object sender, EventArgs e)
        {
            // Folding needs both a real buy point and at least one good.
            if (Instance.SelectedBuyPoint.BuyPointID == 0)
            {
                await Instance.Show("სავაჭრო წერტილი უნდა იყოს არჩეული, რომ შეძლოთ დოკუმენტის ჩაკეცვა");
                return;
            }

            if (Instance.DocGoods == null || Instance.DocGoods.Count == 0)
            {
                await Instance.Show("ერთი საქონელი მაინც უნდა იყოს არჩეული, რომ შეძლოთ დოკუმენტის ჩაკეცვა");
                return;
            }

                bool answer = await Instance.Ask("დარწმუნებული ხართ, რომ გსურთ დოკუმენტის ჩაკეცვა");
            if (!answer) return;

            if (docObject == null) docObject = new DocEdit();

            docObject.Delivery = Delivery.Date.ToString("yyyy-MM-dd");
            docObject.DocTypeID = this.DocType;
            docObject.Note = iNote.Text;
            

            // A fresh list is filled with each item's Clone, so the stored document does not share
            // the list with Instance.DocGoods.
            docObject.DocGoods = new List<MyGoods.Item>();
            docObject.BuyPoint = Instance.SelectedBuyPoint;

            foreach (MyGoods.Item g in Instance.DocGoods)
            {
                docObject.DocGoods.Add(g.Clone);
            }

            int retReason = 0;

            // Returns store the return reason and a pay type of 0; every other type stores the pay
            // type and a reason of 0. Both cast SelectedItem, so the matching picker must hold a
            // selection.
            if (DocType == enDocType.Return) retReason = ((DicItem)ReturnReason.SelectedItem).ID;

            int payTypeID = 0;
            if (DocType != enDocType.Return) payTypeID = ((DicItem)PayTypeID.SelectedItem).ID;
            docObject.PayTypeID = payTypeID;
            docObject.ReturnReasonID = retReason;

            // If Minimize reports failure the page stays open with its data.
            if (!docObject.Minimize()) return;

            await Navigation.PopAsync();
        }

        private async void MakePay()
        {
            // An empty or non-numeric amount counts as 0, which is refused below.
            decimal.TryParse(Amount.Text, out decimal AmountValue);

           
            // Example: text "abc" or "0" parses to 0 and is refused; "25.50" passes.
            if (AmountValue <= 0 && DocType == enDocType.Payment)
            {
                await Instance.Show("მიუთითეთ თანხა");
                Amount.Focus();
                btnSave.IsEnabled = true;
                return;
            }

      
            Dictionary<string, string> list = new Dictionary<string, string>();
            list.Add("BuyPointID", Instance.SelectedBuyPoint.BuyPointID.ToString());
            // The raw text is sent, not the parsed value.
            list.Add("Amount", Amount.Text);
            

            clsResult R = await clsResult.Object(enUrlCommand.Payment, string.Empty, list);

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                btnSave.IsEnabled = true;
                return;
            }


            // Only after the server succeeds is the buy point marked visited and the page closed.
            MyBuyPoints.SetVisited(Instance.SelectedBuyPoint);
            await Instance.Show("ოპერაცია დასრულდა წარმატებით");
            await Navigation.PopAsync();
        }


        private async Task MakeDoc()
        {
            // The goods and buy point checks come first, so the later reads of
            // SelectedBuyPoint.BuyPointID and DocGoods never hit null.
            if (Instance.DocGoods == null || Instance.DocGoods.Count == 0)
            {
                await Instance.Show("საქონელი არ არის შერჩეული");
                btnSave.IsEnabled = true;
                return;
            }

            if (Instance.SelectedBuyPoint == null || Instance.SelectedBuyPoint.BuyPointID == 0)
            {
                await Instance.Show("სავაჭრო წერტილი არ არის მითითებული");
                btnSave.IsEnabled = true;
                return;
            }

            // DocAmount only holds a value when it is visible, which is a sale with the second
            // payment type; empty or non-numeric text counts as 0.
            decimal.TryParse(DocAmount.Text, out decimal AmountValue);

            // PayTypeID index 0 is the placeholder added in GetPayTypes, so index 1 is the first
            // pay type from the server; for a sale that choice needs a positive amount.
            if (PayTypeID.SelectedIndex == 1 && AmountValue <= 0 && DocType == enDocType.Sale)
            {
                await Instance.Show("თანხა არ არის მითითებული");
                btnSave.IsEnabled = true;
                return;
            }

            // An operator's document type is sent negated: an enum value of 3 goes out as "-3".
            // The same string is also passed to clsResult.Object as its second argument.
            int dt = (int)DocType;
            if(Instance.UserType == enUserType.Operator) dt *= -1;
            string _DocTypeID = dt.ToString();
            string _BuyPointID = Instance.SelectedBuyPoint.BuyPointID.ToString();
            string _StatusA = "0";
            // The delivery date is always sent, even when the picker is hidden.
            string _FormDateB = Delivery.Date.ToString("yyyy-MM-dd");
            string _ListB = "0";
            // Coordinates are always sent as "0".
            string _Latitude = "0";
            string _Longitude = "0";
            string _Note = iNote.Text;
            string _Payed = AmountValue.ToString();

            if (DocType == enDocType.Return) _ListB = ((DicItem)ReturnReason.SelectedItem).ID.ToString();
            if (DocType != enDocType.Return) _StatusA = ((DicItem)PayTypeID.SelectedItem).ID.ToString();

            // Builds a tag-delimited list, one {{i}} block per line. Example: GoodsAccID 12,
            // QuantityR 2, Price 1.5 gives
            // "{{d}}{{i}}{{G}}12{{/G}}{{Q}}2{{/Q}}{{P}}1.5{{/P}}{{/i}}{{/d}}". The numbers use the
            // current culture's ToString format.
            string _Goods = string.Empty;

            _Goods += "{{d}}";
            foreach (MyGoods.Item g in Instance.DocGoods)
            {
                _Goods += "{{i}}";
                _Goods += "{{G}}" + g.GoodsAccID.ToString() + "{{/G}}";
                _Goods += "{{Q}}" + g.QuantityR.ToString()  + "{{/Q}}";
                _Goods += "{{P}}" + g.Price.ToString() + "{{/P}}";
                _Goods += "{{/i}}";
            }
            _Goods += "{{/d}}";

          
            Dictionary<string, string> list = new Dictionary<string, string>();

            // DocID 0 asks for a new document; otherwise the edited document's ID is sent.
            if (docObject == null) list.Add("DocID", "0");
            else list.Add("DocID", docObject.DocID.ToString());
            list.Add("DocTypeID", _DocTypeID);
            list.Add("BuyPointID", _BuyPointID);
            list.Add("StatusA", _StatusA);
            list.Add("FormDateB", _FormDateB);
            list.Add("ListB", _ListB);
            list.Add("Latitude", _Latitude);
            list.Add("Longitude", _Longitude);
            list.Add("Note", _Note);
            list.Add("Goods", _Goods);
            list.Add("Payed", _Payed);


            clsResult R = await clsResult.Object(enUrlCommand.Document, _DocTypeID, list);

            if (!R.Successed)
            {
               await Instance.Error(R.Message);
                btnSave.IsEnabled = true;
                return;
            }


            MyBuyPoints.SetVisited(Instance.SelectedBuyPoint);
            MyDocResult doc = new MyDocResult(R.Items);

            string msg = string.Empty;
            // A DocN longer than 10 characters is shown as the message itself with the ID added; a
            // shorter DocN is shown as the registered number under a success line.
            if (doc.DocN.Length > 10) msg = doc.DocN + System.Environment.NewLine + "ID: " + doc.DocID.ToString();
            else
            {
                msg = "დოკუმენტი დარეგისტრირდა წარმატებით" + System.Environment.NewLine + "No: " + doc.DocN;
            }

            await Instance.Show(msg);

            // A saved DocEdit is destroyed so the folded copy doesn't stay behind after it was
            // sent.
            if (docObject != null) docObject.Destroy();

            await Navigation.PopAsync();
        }

        private void SetTotals()
        {
            // With no goods list the footer is emptied and hidden; an empty list still shows count
            // 0 and total 0.00.
            if (Instance.DocGoods == null)
            {
                footerCount.Text = string.Empty;
                footerTotal.Text = string.Empty;
                stackFooter.IsVisible = false;
                return;
            }

            decimal total = default(decimal);
            int count = 0;
            foreach (MyGoods.Item it in Instance.DocGoods)
            {
                // Each line is rounded to cents before summing, away from zero on a midpoint: 3 ×
                // 0.335 = 1.005 becomes 1.01.
                total += Math.Round((it.QuantityR * it.Price), 2, MidpointRounding.AwayFromZero);
                count++;
            }

            footerCount.Text = count.ToString("N0");
            footerTotal.Text = total.ToString("N2");
            stackFooter.IsVisible = true;

            // Only for this one TaxID is the paid amount pre-filled with the total when the second
            // pay type is chosen.
            if(Instance.TaxID.Equals("401981129"))
            {
                if (PayTypeID.SelectedIndex == 1) DocAmount.Text = total.ToString("N2");
            }

        }

        /// <summary>
        /// Turns the user's HTML option markup into DicItems: "&lt;option
        /// value=1&gt;Cash&lt;/option&gt;" becomes "1|Cash~", then splitting on "~" gives "1|Cash"
        /// for the DicItem constructor.
        /// </summary>
        private void GetPayTypes()
        {
            PayTypeID.IsVisible = true;
            string l = Instance.User.PayTypes;
            l = l.Replace("<option value=", "");
            l = l.Replace("</option>", "~");
            l = l.Replace(">", "|");

            string[] rows = new string[] { "~" };

            List<DicItem> list = new List<DicItem>();

            // The ID -1 placeholder always sits at index 0 and is the default selection, unless a
            // specific TaxID makes the item with ID 1 the default.
            DicItem defaultValue = new DicItem(-1, "ანგარიშსწორება");


            list.Add(defaultValue);
            foreach (string item in l.Split(rows, StringSplitOptions.RemoveEmptyEntries))
            {
                DicItem i = new DicItem(item);
                list.Add(i);
                if (Instance.TaxID.Equals("209437242") && i.ID == 1) defaultValue = i;
            }

            PayTypeID.ItemsSource = list;
            PayTypeID.ItemDisplayBinding = new Binding("Name");
            PayTypeID.SelectedItem = defaultValue;
        }

        /// <summary>
        /// Parses return reasons the same way as GetPayTypes but with no placeholder, so the first
        /// reason is preselected, and the picker is hidden when there are none.
        /// </summary>
        private void GetReturnReasons()
        {
            ReturnReason.IsVisible = true;
            string l = Instance.User.ReturnReasons;
            l = l.Replace("<option value=", "");
            l = l.Replace("</option>", "~");
            l = l.Replace(">", "|");

            string[] rows = new string[] { "~" };

            List<DicItem> list = new List<DicItem>();

            foreach (string item in l.Split(rows, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(new DicItem(item));
            }

            ReturnReason.ItemsSource = list;
            ReturnReason.ItemDisplayBinding = new Binding("Name");
            ReturnReason.SelectedIndex = 0;

            if (list.Count == 0) ReturnReason.IsVisible = false;
        }

        private void conCall_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;

            MyBuyPoints.Item R = menuitem.BindingContext as MyBuyPoints.Item;
            if (R == null) return;

            // The ID 0 placeholder buy point has no phone to call.
            if (R.BuyPointID == 0) return;

            Instance.CallTo(R.Phone);
        }

        private async void conViewB_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            // The BindingContext is cast with as and used without a null check, so the menu item
            // must be bound to a MyBuyPoints.Item.
            int bID = (menuitem.BindingContext as MyBuyPoints.Item).BuyPointID;
            if (bID == 0) return;

            BuyPointView p = new BuyPointView(bID);
            await Navigation.PushModalAsync(p);
        }

        async void conSite_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            MyBuyPoints.Item R = (MyBuyPoints.Item)menuitem.BindingContext;

            // A missing website is reported instead of opening an empty address.
            if (string.IsNullOrEmpty(R.WebSite))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
                return;
            }

            Instance.GoToUrl(R.WebSite);
        }

        /// <summary>
        /// Unlike ListViewG_ItemTapped and conCheck_Clicked, this shows the goods view as a modal
        /// page.
        /// </summary>
        async void conViewG_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            MyGoods.Item R = (MyGoods.Item)menuitem.BindingContext;
            if (R == null) return;

            GoodsView gw = new GoodsView(R.BarCode);
            await Navigation.PushModalAsync(gw);
        }

        void conCheck_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            MyGoods.Item R = (MyGoods.Item)menuitem.BindingContext;

            GoodsView gw = new GoodsView(R.BarCode);

            Navigation.PushAsync(gw);
        }

        async void conDelG_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            MyGoods.Item R = (MyGoods.Item)menuitem.BindingContext;
            if (R == null) return;

            bool answer = await Instance.Ask("ნამდვილად გინდათ საქონლის ამოშლა?");

            if (!answer) return;

            // Removes only the first line with the same GoodsAccID; the break right after Remove
            // is required, since continuing a foreach over a list it changed throws.
            foreach (MyGoods.Item it in Instance.DocGoods)
            {
                if (it.GoodsAccID == R.GoodsAccID)
                {
                    Instance.DocGoods.Remove(it);
                    break;
                }
            }

            // The list is rebound and the totals redone so the removed line and the new sums show
            // at once.
            ListViewG.ItemsSource = null;
            ListViewG.ItemsSource = Instance.DocGoods;
            SetTotals();
        }

        void PayTypeID_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The paid amount entry is shown only for a sale on the first real pay type, matching
            // the check in MakeDoc; SetTotals then may pre-fill it.
            DocAmount.IsVisible = PayTypeID.SelectedIndex == 1 && DocType == enDocType.Sale;
            SetTotals();
        }


    }
}
