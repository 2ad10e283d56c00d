/*
 * Builds the app's main menu page and routes each menu button to its screen, sharing all state
 * through the static Instance object. The constructor first hides buttons by user type, then
 * LoadCustomForms applies the server-supplied form list, so form settings win over the user-type
 * defaults. Every time the page appears it clears the current document goods and buy point and
 * rebuilds the list of minimized documents. Refresh and sign-out replace the whole navigation
 * stack with a new Login page, and sign-out also drops every cached list so the next login starts
 * empty.
 */
using LANTADEX.Classes;
using static LANTADEX.Classes.MyForms;
using LANTADEX.Classes.MyUserDefinition;
using System;
using System.Management;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartMenu : ContentPage
    {
        public StartMenu()
        {
            InitializeComponent();

            // The sandbox button is made visible unconditionally here, although a matching form
            // entry in LoadCustomForms can still change it.
            btnSandBox.IsVisible = true;

            // Operators lose the payment, order and return buttons, and all other user types lose
            // the contact button.
            if (Instance.UserType == enUserType.Operator)
            {
                btnPay.IsVisible = false;
                btnOrder.IsVisible = false;
                btnReturn.IsVisible = false;
            }
            else
            {
                btnContact.IsVisible = false;
            }

            // Must run after the visibility rules above, because it copies IsVisible from each
            // form item and can show a button the user-type branch just hid.
            LoadCustomForms();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set by btnRefresh_Clicked before going back to Login. It is cleared
            // before the await, so an OnAppearing that fires while the message is still open will
            // not show it a second time.
            if (Instance.AutoLogin)
            {
                Instance.AutoLogin = false;
                await Instance.Show("მონაცემები განახლდა წარმატებით");
            }
            // These are reset on every appearance, so returning from a Document page does not
            // carry its goods or buy point into the next document. The buy point becomes an empty
            // Item rather than null.
            Instance.DocGoods = null;
            Instance.SelectedBuyPoint = new Classes.MyBuyPoints.Item();
            LoadMinimizedDocs();
        }//OnAppearing
        private async void btnSale_Clicked(object sender, EventArgs e)
        {
            Document p = new Document(enDocType.Sale);

            await Navigation.PushAsync(p);
        }
        private async void btnSaleL_Clicked(object sender, EventArgs e)
        {
            Document p = new Document(enDocType.Sale);

            await Navigation.PushAsync(p);
        }
        private async void btnReturn_Clicked(object sender, EventArgs e)
        {
            Document p = new Document(enDocType.Return);

            await Navigation.PushAsync(p);
        }
        private async void btnOrder_Clicked(object sender, EventArgs e)
        {
            Document p = new Document(enDocType.Order);

            await Navigation.PushAsync(p);
        }
        private async void btnPay_Clicked(object sender, EventArgs e)
        {
            Document p = new Document(enDocType.Payment);

            await Navigation.PushAsync(p);
        }
        private async void btnMyPage_Clicked(object sender, EventArgs e)
        {
            MyPage p = new MyPage();

            await Navigation.PushAsync(p);
        }
        private async void btnAbout_Clicked(object sender, EventArgs e)
        {
            About p = new About();

            await Navigation.PushModalAsync(p);
        }
        private async void btnTurn_Clicked(object sender, EventArgs e)
        {
            // Passes the button's current text, which LoadCustomForms may have replaced with the
            // form caption.
            DocList p = new DocList(btnTurn.Text);

            await Navigation.PushAsync(p);
        }
        private async void btnWBs_Clicked(object sender, EventArgs e)
        {
            WayBills p = new WayBills();

            await Navigation.PushAsync(p);
        }
        private async void btnRestHall_Clicked(object sender, EventArgs e)
        {
            RestHall p = new RestHall();

            await Navigation.PushAsync(p);
        }
        private async void btnPrices_Clicked(object sender, EventArgs e)
        {
            PriceList p = new PriceList();

            await Navigation.PushAsync(p);
        }
        private void btnRefresh_Clicked(object sender, EventArgs e)
        {
            // Setting AutoLogin makes OnAppearing show the success message once, after the menu is
            // reached again.
            Instance.AutoLogin = true;

            // Replacing MainPage discards the whole navigation stack instead of pushing Login on
            // top of it.
            Application.Current.MainPage = new NavigationPage(new Login());


        }
        private void btnSignOut_Clicked(object sender, EventArgs e)
        {
            // Unlike refresh, sign-out clears the flag and nulls every cached list and selection,
            // so nothing from this session survives into the next login.
            Instance.AutoLogin = false;
            Instance.xBuyPoints = null;
            Instance.xForms = null;
            Instance.xGoods106 = null;
            Instance.xGoods107 = null;
            Instance.xGoods108 = null;
            Instance.xHall = null;
            Instance.xMenu = null;
            Instance.xPrices = null;
            Instance.SelectedBuyPoint = null;
            Instance.SelectedHall = null;

            Application.Current.MainPage = new NavigationPage(new Login());
        }
        private async void btnContact_Clicked(object sender, EventArgs e)
        {
            Contacts p = new Contacts();

            await Navigation.PushAsync(p);
        }
        private void btnGoodsList_Clicked(object sender, EventArgs e)
        {
            var d = new GoodsList();

            Navigation.PushAsync(d);
        }
        private async void btnChat_Clicked(object sender, EventArgs e)
        {
            ChatMembers p = new ChatMembers();
            await Navigation.PushAsync(p);

        }
        private async void btnInventar_Clicked(object sender, EventArgs e)
        {
            Inventar p = new Inventar();
            await Navigation.PushAsync(p);
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private async void ImageButton_Clicked(object sender, System.EventArgs e)
        {

            // DisplayActionSheet returns the text of the chosen option, and the case labels below
            // must match these strings exactly. Dismissing the sheet matches no case, so nothing
            // happens.
            var action = await DisplayActionSheet("LANTADEX", null, null, "დავრეკოთ ცხელ ხაზზე", "გავხსნათ ოფიციალური ვებ-გვერდი", "გადავიდეთ Facebook გვერდზე");

            switch (action)
            {
                case "დავრეკოთ ცხელ ხაზზე":
                    Instance.CallTo("0325550199");
                    break;

                case "გავხსნათ ოფიციალური ვებ-გვერდი":
                    Instance.GoToUrl("www.erp-vendor.example");
                    break;

                case "გადავიდეთ Facebook გვერდზე":
                    if (Device.RuntimePlatform.Equals("UWP")) //  UWP Windows Platform - არ მუშაობს Launcher.TryOpenAsync-თი
                    {
                        await Browser.OpenAsync("https://www.facebook.com/erpvendor", BrowserLaunchMode.SystemPreferred);
                    }
                    else
                    {
                        // On other platforms the Facebook app is opened through its own URI
                        // scheme. TryOpenAsync returns false instead of throwing when no app
                        // handles the URI, and that result is ignored here.
                        await Launcher.TryOpenAsync(new Uri("fb://page/000000000000000"));
                    }
                    break;
            }

        }
        private async void ListViewD_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped row is one of Instance.MinimizedDocs, and it is reopened in Document to
            // continue editing.
            var d = e.Item as DocEdit;
            Document p = new Document(d);
            await Navigation.PushAsync(p);
        }
        private async void conDelete_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            // Returns quietly when the event did not come from a context-menu item.
            if (menuitem == null) return;
            // The context action's BindingContext is the list row it belongs to, which is a
            // DocEdit from MinimizedDocs.
            var d = (DocEdit)menuitem.BindingContext;

            // Asks for confirmation and shows the document's description below a blank line.
            bool answer = await Instance.Ask("ნამდვილად გსურთ ჩაკეცილი დოკუმენტის წაშლა?" + Environment.NewLine + Environment.NewLine + d.DocDescription);
            if (!answer) return;

            // The list is rebuilt only when Delete reports success, so a failed delete leaves the
            // visible list as it was.
            if (d.Delete())
                LoadMinimizedDocs();
        }
        private async void conOpen_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null) return;
            var d = (DocEdit)menuitem.BindingContext;

            Document p = new Document(d);
            await Navigation.PushAsync(p);
        }
        private void LoadMinimizedDocs()
        {
            // With no minimized documents, both the frame and its label are hidden and the list is
            // left untouched.
            if (Instance.MinimizedDocs.Count == 0)
            {
                frmMinDocs.IsVisible = false;
                lblMinDocs.IsVisible = false;
                return;
            }
            lblMinDocs.IsVisible = true;
            // Setting the source to null first makes the ListView rebind, even though the same
            // collection object is assigned again.
            ListViewD.ItemsSource = null;
            ListViewD.ItemsSource = Instance.MinimizedDocs;
            frmMinDocs.IsVisible = true;
            // Height grows by 40 per document plus 10 of padding: three documents give 3 * 40 + 10
            // = 130.
            frmMinDocs.HeightRequest = Instance.MinimizedDocs.Count * 40 + 10;
        }
        private void LoadCustomForms()
        {
            // If no form list has been loaded, for example after sign-out cleared it, the buttons
            // keep their constructor visibility.
            if(Instance.xForms == null) return;
            foreach(Classes.MyForms.Item X in Instance.xForms)
            {
                Button b = X.Button;
                Button butt = null;
                switch (X.IDx)
                {
                    // Each free user form gets its prebuilt button from the item, wired to
                    // OnFormButtonClicked and appended to stackForms. Every other known ID maps to
                    // an existing menu button instead.
                    case enUserForms.UserForm:
                        b.Clicked += OnFormButtonClicked;
                        stackForms.Children.Add(b);
                        break;
                    case enUserForms.SaleRetail:
                        butt = btnSale;
                        break;
                    case enUserForms.Order:
                        butt = btnOrder;
                        break;
                    case enUserForms.Return:
                        butt = btnReturn;
                        break;
                    case enUserForms.Payment:
                        butt = btnPay;
                        break;
                    case enUserForms.DocList:
                        butt = btnTurn;
                        break;
                    case enUserForms.Prices:
                        butt = btnPrices;
                        break;
                    case enUserForms.SaleLiquid:
                        butt = btnSaleL;
                        break;
                    case enUserForms.Contacts:
                        butt = btnContact;
                        break;
                    case enUserForms.WBs:
                        butt = btnWBs;
                        break;
                    case enUserForms.Hall:
                        butt = btnRestHall;
                        break;
                    case enUserForms.GoodsList:
                        butt = btnGoodsList;
                        break;
                    case enUserForms.Inventar:
                        butt = btnInventar;
                        break;
                    case enUserForms.Chat:
                        butt = btnChat;
                        break;
                }//switch
                // IDs with no case leave butt null and are skipped. Mapped buttons take their
                // caption, colour and visibility from the form item.
                if(butt != null)
                {
                    butt.Text = b.Text;
                    butt.BackgroundColor = b.BackgroundColor;
                    butt.IsVisible = b.IsVisible;
                }
            }//foreach
        }
        private async void OnFormButtonClicked(object sender, EventArgs e)
        {

            // Relies on the form button's BindingContext being its MyForms.Item, which is handed
            // to CustomForm to build the page.
            var X = (sender as Button).BindingContext as Classes.MyForms.Item;

            CustomForm p = new CustomForm(X);

            await Navigation.PushAsync(p);
        }
        /// <summary>
        /// Uses WMI to find network adapters whose Description matches myDesc, compared ignoring
        /// case, and gives each match a static address, subnet mask and default gateway.
        /// </summary>
        private async void ChangeIP()
        {
            String myDesc = "Intel(R) Centrino(R) Advanced-N 6205";
            String gateway = "192.168.1.1";
            String subnetMask = "255.255.255.0";
            String address = "192.168.1.98";

            ManagementClass adapterConfig = null;

            try
            {
                adapterConfig = new ManagementClass("Win32_NetworkAdapterConfiguration");
            }
            catch (Exception ex)
            {
                // If the WMI class cannot be opened, for example on a platform without
                // System.Management support, an alert shows the error and nothing else runs.
                await DisplayAlert("Error", ex.Message, "Ok");
                return;
            }

            var networkCollection = adapterConfig.GetInstances();

            foreach (ManagementObject adapter in networkCollection)
            {
                string description = adapter["Description"] as string;
                if (String.Compare(description, myDesc, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    try
                    {
                        //set gateway
                        var newGateway = adapter.GetMethodParameters("SetGateways");
                        newGateway["DefaultIPGateway"] = new string[] { gateway };
                        newGateway["GatewayCostMetric"] = new int[] { 1 };
                        // Both parameter sets are prepared before any call. The static address is
                        // then applied with EnableStatic before SetGateways sets the gateway at
                        // metric 1.
                        var newAddress = adapter.GetMethodParameters("EnableStatic");
                        newAddress["IPAddress"] = new string[] { address };
                        newAddress["SubnetMask"] = new string[] { subnetMask };
                        adapter.InvokeMethod("EnableStatic", newAddress, null);
                        adapter.InvokeMethod("SetGateways", newGateway, null);
                        Console.WriteLine("Updated to static IP address!");
                    }
                    catch (Exception ex)
                    {
                        // A failure on one adapter is only written to the console, and the loop
                        // goes on to the next adapter.
                        Console.WriteLine("Unable to Set IP : " + ex.Message);
                    }
                }
            }


        }

    }
}
