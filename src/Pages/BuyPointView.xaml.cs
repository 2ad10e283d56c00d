/*
 * Fetches one buy point by its ID and shows its details, with an optional photo, on a page that is
 * closed modally. The constructor stores the ID and starts an asynchronous load. That load turns
 * the result into label/value rows and decodes the photo. The fetched result stays in a field so
 * the call, website and copy handlers can read from it later.
 */
using LANTADEX.Classes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.IO;
using Xamarin.Essentials;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyPointView : ContentPage
    {
        /// <summary>
        /// Holds the fetched result shared by GetData and the click handlers, and stays null until
        /// a fetch completes.
        /// </summary>
        clsResult R;
        int BuyPointID = 0;
        public BuyPointView(int ID)
        {
            InitializeComponent();
            BuyPointID = ID;
            // This call is not awaited, so the constructor returns before the data arrives and the
            // list fills in later.
            GetData();
        }

        async void GetData()
        {
            // An ID of zero means there is nothing to load, so the page stays empty.
            if (BuyPointID == 0) return;

            R = await clsResult.Object(enUrlCommand.BuyPointID, BuyPointID.ToString());
            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }
               

            if (R.Table == null) return;
            if (R.Table.Rows.Count == 0) return;


            // Each entry pairs a fixed display label with the result value read by field name.
            Dictionary<string, string> O = new Dictionary<string, string>();
            O.Add("ID", R.Value("BuyPointID"));
            O.Add("საიდენტიფიკაციო N", R.Value("OrgTaxID"));
            O.Add("ორგანიზაციის დასახელება", R.Value("OrgNameL"));
            O.Add("ორგანიზაციის დირექტორი / ხელმძღვანელი", R.Value("Director"));
            O.Add("დღგ-ის სტატუსი", R.Value("VatValue"));
            O.Add("სავაჭრო წერტილის კოდი", R.Value("BuyPointCode"));
            O.Add("სავაჭრო წერტილის დასახელება", R.Value("BuyPointName"));
            O.Add("სავაჭრო წერტილის მისამართი", R.Value("BuyPointAddress"));
            O.Add("განფასება", R.Value("PriceList"));
            O.Add("კონსიგნაცია", R.Value("ConsDays") + " დღე");
            // A credit limit of "0" is turned into an empty string, so the filter below drops that
            // row.
            O.Add("საკრედიტო ლიმიტი", (R.Value("CreditLimit") == "0" ? string.Empty : R.Value("CreditLimit")));
            O.Add("საკონტაქტო ტელეფონი", R.Value("Phone"));
            O.Add("ინვენტარი", R.Value("Assets"));

            Dictionary<string, string> P = new Dictionary<string, string>();
            // Only pairs whose trimmed value is non-empty are kept. An empty ConsDays still
            // carries the appended suffix, which is not blank after trimming, so that row stays.
            foreach (KeyValuePair<string, string> p in O)
                if (!string.IsNullOrEmpty(p.Value.Trim())) P.Add(p.Key, p.Value);

            ListViewInfo.ItemsSource = P;

            if (R.Value("Photo") == null) return;
            if (!string.IsNullOrEmpty(R.Value("Photo"))) frmPhoto.IsVisible = true;

            // The photo arrives as a Base64 string and is decoded into the bytes behind the image.
            byte[] photo = Convert.FromBase64String(R.Value("Photo"));



            Stream strm = new MemoryStream(photo);

            // The factory hands back the same stream each time it is invoked.
            imagePhoto.Source = ImageSource.FromStream(() =>  strm);


        }

        void conCall_Clicked(object sender, EventArgs e)
        {
            Instance.CallTo(R.Value("Phone"));
        }

        async void conSite_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(R.Value("WebSite")))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
            }
            else
                Instance.GoToUrl(R.Value("WebSite"));
        }

        async void conCopy_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem == null)
                return;

            // Each row's binding context is a pair from the ItemsSource set in GetData, so this
            // cast matches it.
            var pair = (KeyValuePair<string, string>)menuitem.BindingContext;
            try
            {
                var text = $"{pair.Key}: {pair.Value}";
                // Clipboard failures are shown to the user instead of escaping this async void
                // handler.
                await Clipboard.SetTextAsync(text);
            }
            catch (Exception ex)
            {
                await Instance.Error(ex.Message);
            }

        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
