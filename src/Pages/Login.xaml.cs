/*
 * Runs the login screen: it sets up a device identifier, a tax ID and the service address from
 * stored properties, then on login authenticates and loads buy points, three goods lists, prices
 * and forms into the shared Instance state, advancing a progress bar between steps. Each server
 * call blocks on clsResult.Object(...).Result and throws on failure, so one catch in
 * btnLogin_Clicked handles any failing step. Only after every step succeeds are the IMEI and tax
 * ID saved and the main page replaced with StartMenu.
 */
using System;
using System.Net;
using LANTADEX.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Newtonsoft.Json;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Duration in milliseconds of each ProgressTo animation step.
        /// </summary>
        private uint progressTime = 150;
        
        public Login()
        {
            InitializeComponent();
            AppVersion.Text = Instance.AppVersion;
            AppBuild.Text = Instance.AppBuild;
            AppPublished.Text = Instance.AppPublished();
            NavigationPage.SetHasNavigationBar(this, false);

            // An empty stored IMEI gets a generated one, except on UWP, where it stays empty and
            // login later asks for it.
            string imeiText = ImeiRead();

            if (string.IsNullOrEmpty(imeiText) && Device.RuntimePlatform != "UWP")
            {
                // A GUID string is 36 characters, so characters 9 to 27 give four groups of four
                // hex digits joined by hyphens, uppercased.
                imeiText = Guid.NewGuid().ToString().Substring(9, 19).ToUpper();
                ImeiSave(imeiText);
            }
            // Shows the value read back from storage rather than the local variable.
            Imei.Text = ImeiRead();

            string serviceUrl = Instance.PropRead("UserServiceUrl");
            if (string.IsNullOrEmpty(serviceUrl))
            {
                Instance.ServiceDomain = Instance.ServiceDefault;
                // "___" marks that the built-in default service is in use.
                linkServiceUrl.Text = "___";
            }
            else
            {
                Instance.ServiceDomain = serviceUrl;
                linkServiceUrl.Text = ServiceHost(Instance.ServiceDomain);
            }
            TaxID.Text = Instance.PropRead("TaxID");
            /************  Tap - 7ჯერ IMEI-ის შეცვლა  ********************/
            TapLogo.Tapped += (s, e) =>
            {
                TappedLogo();
            };

            if (string.IsNullOrEmpty(TaxID.Text))
                TaxID.Text = "000000000";
        }
        /// <summary>
        /// Counts logo taps toward the IMEI reset, which needs seven in a row.
        /// </summary>
        int taps = 0;

        private async void TappedLogo()
        {
            taps++;
            if (taps < 7) return;
            // The count restarts once the seventh tap is reached, whatever the user answers next.
            taps = 0;
            bool answer = await Instance.Ask("დარწმუნებული ხართ, რომ გსურთ IMEI-ის განახლება?");
            if (!answer) return;
            answer = await Instance.Ask("IMEI-ის განახლების შემთხვევაში ვერ გაივლით აპლიკაციაში ავტორიზაციას, სანამ თქვენი ადმინისტრატორი არ გაანახლებს ინფორმაციას თქვენი IMEI-ის შესახებ მონაცემთა ბაზაში." + Environment.NewLine + Environment.NewLine + "დარწმუნებული ხართ, რომ გსურთ IMEI-ის განახლება, ხომ არ გადავდოთ სხვა დროისთვის?");
            // The second prompt asks whether to postpone, so a yes here cancels the reset.
            if (answer) return;

            ImeiSave(Guid.NewGuid().ToString().Substring(9, 19).ToUpper());
            Imei.Text = ImeiRead();
            await Instance.Show("თქვენი IMEI განახლებულია." + Environment.NewLine + Environment.NewLine + "ავტორიზაციის გასასვლელად დაუკავშირდით ადმინისტრატორს და მიაწოდეთ თქვენი ახალი IMEI.");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Instance.AutoLogin)
            {
                // Null sender and args are passed, and the handler uses neither.
                btnLogin_Clicked(null, null);
            }
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(TaxID.Text.Trim()))
            {
                await DisplayAlert("LANTADEX", "საიდენტიფიკაციო ნომერის მითითება აუცილებელია", "კაი");
                TaxID.Focus();
                return;
            }
            if (string.IsNullOrEmpty(Imei.Text.Trim()))
            {
                await DisplayAlert("LANTADEX", "IMEI კოდის მითითება აუცილებელია", "კაი");
                Imei.Focus();
                return;
            }

            myProgress.IsVisible = true;
            // These values go into shared state before authorization because later server calls
            // can read them.
            Instance.TaxID = TaxID.Text;
            Instance.IMEI = Imei.Text;
            try
            {
                // სერვერთან კონეთქვავს ამყარება
                lblWaitContent.Text = "ავტორიზაცია";
                await myProgress.ProgressTo(0.1, progressTime, Easing.Linear);
                await Authorization();
                // The login form is hidden only once authorization has succeeded.
                stackProgres.IsVisible = true;
                stackLogin.IsVisible = false;

                // სავაჭრო წერტილების ჩატვირთა
                lblWaitContent.Text = "სავაჭრო წერტილების ჩატვირთა";
                await myProgress.ProgressTo(0.25, progressTime, Easing.Linear);
                // The loaders run synchronously between progress animations, and each one throws
                // when the server reports failure.
                GetBuyPoints();

                // გაყიდვისათვის განკუთვნილი საქონელი
                lblWaitContent.Text = "საქონლის ჩატვირთა";
                await myProgress.ProgressTo(0.40, progressTime, Easing.Linear);
                // 106, 107 and 108 select the sale, purchase and self-billing goods lists, each
                // stored in its own field by GetGoods.
                GetGoods(106);
                await myProgress.ProgressTo(0.50, progressTime, Easing.Linear);

                // შესყიდვისათვის განკუთვნილი საქონელი
                GetGoods(107);
                await myProgress.ProgressTo(0.60, progressTime, Easing.Linear);

                // თვითმიწერისათვის განკუთვნილი საქონელი
                GetGoods(108);

                // განფასებების ჩატვირთა
                lblWaitContent.Text = "განფასებების ჩატვირთა";
                await myProgress.ProgressTo(0.75, progressTime, Easing.Linear);
                GetPrices();

                // ფორმების ჩატვირთა
                lblWaitContent.Text = "ფორმების ჩატვირთა";
                await myProgress.ProgressTo(0.90, progressTime, Easing.Linear);
                GetForms();

                // ჩატვირთვის დასრულება
                lblWaitContent.Text = "სისტემის ჩატვირთვა";
                await myProgress.ProgressTo(1.00, progressTime, Easing.Linear);
            }
            catch (Exception ex)
            {
                // An empty message, thrown when the PIN check fails, returns to the login form
                // without showing an error.
                if (!String.IsNullOrEmpty(ex.Message)) await Instance.Error(ex.Message + Environment.NewLine + Environment.NewLine + "პროცედურა: " + lblWaitContent.Text + "");

                stackProgres.IsVisible = false;
                stackLogin.IsVisible = true;
                return;
            }

            // Saves the identifiers only after a full successful load.
            ImeiSave(Imei.Text);
            Instance.PropSave("TaxID", TaxID.Text);

            // Replacing MainPage drops the login page from navigation.
            Application.Current.MainPage = new NavigationPage(new StartMenu());

        }

        public async Task<bool> Authorization()
        {
            clsResult R = clsResult.Object(enUrlCommand.Login).Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            // The user object must exist before CheckPIN runs.
            Instance.User = MyUser.Instance(R.Items);

            bool result = await Instance.CheckPIN();
            if (!result) throw new Exception(string.Empty);
            return true;
        }
        private void GetBuyPoints()
        {
            clsResult R = clsResult.Object(enUrlCommand.BuyPoints).Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            Instance.xBuyPoints = MyBuyPoints.Instance(R.Items);
        }
        private void GetGoods(int docType)
        {
            clsResult R = clsResult.Object(enUrlCommand.Goods, $"{docType}").Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            // Any other docType is loaded but not stored.
            switch (docType)
            {
                case 106:
                    Instance.xGoods106 = MyGoods.Instance(R.Items);
                    break;

                case 107:
                    Instance.xGoods107 = MyGoods.Instance(R.Items);
                    break;

                case 108:
                    Instance.xGoods108 = MyGoods.Instance(R.Items);
                    break;
            }
        }
        private void GetPrices()
        {
            clsResult R = clsResult.Object(enUrlCommand.Price).Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            Instance.xPrices = MyPrices.Instance(R.Items);
        }
        private void GetForms()
        {
            clsResult R = clsResult.Object(enUrlCommand.CustomForm).Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            Instance.xForms = MyForms.Instance(R.Items);

            // Reads the first form, so the form list must not be empty.
            Instance.User.UIL = Instance.xForms[0].UIL;
        }

        private void ImeiSave(string imei) => Instance.PropSave("IMEI", imei);
        private string ImeiRead()
        {
            return Instance.PropRead("IMEI");
        }

        private static string ServiceHost(string url)
        {
            // With no "//", IndexOf gives -1, start becomes 1, and the next line resets it to 0.
            int start = url.IndexOf("//") + 2;
            if (start < 2) start = 0;
            int end = url.LastIndexOf("/");
            return end > start ? url.Substring(start, end - start) : url.Substring(start);
        }

        private void TaxID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // "000000000", the constructor's fallback value, shows "SandBox" without calling the
            // server.
            if (TaxID.Text.Equals("000000000"))
            {
                OrgName.Text = "SandBox";
                return;
            }


            Instance.TaxID = TaxID.Text;
            // Every text change makes a blocking lookup; on failure the name field is cleared.
            clsResult R = clsResult.Object(enUrlCommand.GetNameFromRs, TaxID.Text).Result;
            if (!R.Successed)
            {
                OrgName.Text = String.Empty;
            }
            else
            {
                OrgName.Text = R.Value("Name");
            }
            return;
        }
        private async void OnServiceUrlTapped(object sender, System.EventArgs e)
        {
            string input = await DisplayPromptAsync("სერვერის მისამართი", "", "OK", "Cancel", "მიუთითეთ სასურველი მისამართი", -1, null, Instance.ServiceDomain);
            // A null result means the prompt was cancelled, so nothing changes.
            if (input == null) return;
            // Drops any query string before saving.
            if (input.IndexOf("?") >= 0) input = input.Substring(0, input.IndexOf("?"));
            // An empty value is still saved, so the constructor also falls back to the default
            // service on later starts.
            Instance.PropSave("UserServiceUrl", input);
            if (string.IsNullOrEmpty(input))
            {
                Instance.ServiceDomain = Instance.ServiceDefault;
                linkServiceUrl.Text = "___";
            }
            else
            {
                Instance.ServiceDomain = input;
                linkServiceUrl.Text = ServiceHost(Instance.ServiceDomain);
            }

        }
    }
}
