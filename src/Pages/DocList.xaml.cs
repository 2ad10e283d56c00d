/*
 * A page that lists documents fetched from the server, filters them locally by search text and
 * shows their count and total amount. The period picker, the document type picker and the chosen
 * buy point (kept in the shared Instance.SelectedBuyPoint) together form the request parameters,
 * and any change to them calls LoadData again. LoadData stores the server result in docs, and
 * BindData filters that list into ListViewD and then calls SetTotals. Tapping a document opens it
 * read-only or in the editor, depending on its state and the user type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANTADEX.Classes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;



using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocList : ContentPage
    {
        /// <summary>
        /// The last server result. BindData filters it but never changes it, so typing in the
        /// search box needs no new request.
        /// </summary>
        List<MyDocList.Item> docs = null;
        /// <summary>
        /// Stays false until the constructor finishes, and LoadData checks it.
        /// </summary>
        bool Loaded = false;

        public DocList(string caption)
        {
            InitializeComponent();

            this.Title = caption;

            // Each picker's index, not its text, is sent to the server, so the order of these
            // entries must stay as it is.
            Periods.Items.Add("მიმდინარე დღე");
            Periods.Items.Add("დღეს და გუშინ");
            Periods.Items.Add("მიმდინარე თვე");
            Periods.Items.Add("მიმდინარე წელი");
            Periods.Items.Add("წინა თვე");
            Periods.Items.Add("წინა წელი");
            Periods.SelectedIndex = 0;


            DocTypes.Items.Add("ყველა დოკუმენტი");
            DocTypes.Items.Add("რეალიზაციის დოკუმენტები");
            DocTypes.Items.Add("მიღებული შეკვეთები");
            DocTypes.Items.Add("კლიენტისგან დაბრუნების დოკუმენტები");
            DocTypes.Items.Add("გადახდები");
            DocTypes.SelectedIndex = 0;


            // Operators do not choose a buy point or a document type. LoadData sends a fixed
            // document type for them.
            if (Instance.UserType == enUserType.Operator)
            {
                frmBuyPoint.IsVisible = false;
                DocTypes.IsVisible = false;
            }



            // Set last. LoadData does nothing until now, so any SelectedIndexChanged events raised
            // by the assignments above make no request.
            Loaded = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadData();



            // With no chosen buy point the list stays hidden, and the request above used
            // BuyPointID "0".
            if (Instance.SelectedBuyPoint == null) return;

            List<MyBuyPoints.Item> xlist = new List<MyBuyPoints.Item>();
            xlist.Add(Instance.SelectedBuyPoint);
            ListViewB.ItemsSource = xlist;

            // The list gets a fixed height only for a real buy point. An entry with ID 0 keeps the
            // default height.
            if (Instance.SelectedBuyPoint.BuyPointID != 0) ListViewB.HeightRequest = 60;

            //კონკრეტულ კლიენტზე გავიდა
            if (Instance.SelectedBuyPoint.BuyPointID != 0) LoadData();


        }

        /// <summary>
        /// Puts a new empty item in the shared selection before opening the buy point picker. When
        /// the modal closes, OnAppearing reads whatever that selection holds then.
        /// </summary>
        private void BrowsBuyPoint()
        {
            Instance.SelectedBuyPoint = new MyBuyPoints.Item();

            BuyPoints C = new BuyPoints();

            Navigation.PushModalAsync(C);
        }

        private async void LoadData()
        {
            if (!Loaded) return;

            string BuyPointID = "0";
            // "0" is sent when no buy point is chosen.
            if (Instance.SelectedBuyPoint != null) BuyPointID = Instance.SelectedBuyPoint.BuyPointID.ToString();

            string _doctype = DocTypes.SelectedIndex.ToString();
            string _period = Periods.SelectedIndex.ToString();
            // For operators this overrides the picker index.
            if (Instance.UserType == enUserType.Operator) _doctype = "106";




           Dictionary<String, String> parameters = new Dictionary<string, string>();
            parameters.Add("DocTypeID", _doctype);
            parameters.Add("BuyPointID", BuyPointID);
            parameters.Add("PeriodTypeID", _period);




            // Waits for the request to finish before going on. On failure the error is shown and
            // docs keeps its earlier value.
            clsResult R = clsResult.Object(enUrlCommand.DocList, string.Empty, parameters).Result;

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
                return;
            }

            docs = MyDocList.Instance(R.Items);
            BindData();
        }


        private void BindData()
        {

            // The source is cleared first, so if docs is null the list ends up empty.
            ListViewD.ItemsSource = null;



            if (docs == null) return;

            String _search = String.Empty;
            if (Search.Text == null) _search = String.Empty;
            else _search = Search.Text;






            List<MyDocList.Item> filtered = new List<MyDocList.Item>();

            foreach (MyDocList.Item doc in docs)
            {
                Boolean succ = true;

                if (!string.IsNullOrEmpty(_search))
                {
                    // A document passes when the search text appears in its number, BCode, BName,
                    // BAddress, or its amount text with spaces and commas removed. string.Contains
                    // matches case-sensitively here.
                    if (!doc.DocN.Contains(_search) && !doc.BCode.Contains(_search) && !doc.BName.Contains(_search) && !doc.BAddress.Contains(_search) && !doc.Amount.ToString().Replace(" ", "").Replace(",", "").Contains(_search)) succ = false;
                }


                if (succ)
                {
                    filtered.Add(doc);
                }
            }

            ListViewD.ItemsSource = filtered;

            SetTotals();
        }


        private void SetTotals()
        {
            footerCount.Text = "0";
            footerTotal.Text = "0.00";


            if (docs == null) return;


            var _Sum = new decimal();
            int _cnt = 0;


            // The totals count only the filtered documents shown, not all of docs. For example,
            // filtered amounts 10.00, 5.50 and 2.25 give a count of "3" and a total of "17.75".
            foreach (MyDocList.Item item in ListViewD.ItemsSource as List<MyDocList.Item>)
            {
                _Sum = _Sum + item.Amount;
                _cnt++;                
            }


            // N0 and N2 use the current culture's group and decimal separators.
            footerCount.Text = _cnt.ToString("N0");
            footerTotal.Text = _Sum.ToString("N2");


        }


        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindData();
        }

        private void Periods_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadData();
        }

        private void DocTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadData();
        }

        private void ListViewB_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            BrowsBuyPoint();
        }

        async private void ListViewD_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (MyDocList.Item)e.Item;
            int _docid = item.DocID;

            bool _commited = item.Commited;

            // Committed documents, and every document an operator taps, open read-only in DocView.
            // Other documents are loaded in full and opened in the editor.
            if (_commited || Instance.UserType == enUserType.Operator){

                DocView P = new DocView(_docid);
                await Navigation.PushAsync(P);


            }
            else
            {
                MyDocView _doc = null;

                clsResult R = clsResult.Object(enUrlCommand.DocView, item.DocID.ToString()).Result;

                if (!R.Successed)
                {
                    await Instance.Error(R.Message);
                }
                else
                {
                    _doc = new MyDocView(R.Items);
                }

                // If the request failed, the error has already been shown and nothing opens.
                if (_doc == null) return;


                DocEdit _docedit = new DocEdit();

                // The first buy point in the cached list with the same ID is used. If none
                // matches, BuyPoint is never set.
                foreach (MyBuyPoints.Item _bp in Instance.xBuyPoints)
                {
                    if (_bp.BuyPointID == item.BuyPointID)
                    {
                        _docedit.BuyPoint = _bp;
                        break;
                    }
                }

                _docedit.DocID = item.DocID;
                // The server's numeric type is cast straight to enDocType.
                _docedit.DocTypeID = (enDocType)_doc.DocTypeID;
                _docedit.Note = _doc.Note;
                _docedit.PayTypeID = _doc.PayTypeID;
                _docedit.DocGoods = _doc.Items;


                Document P = new Document(_docedit);

                await Navigation.PushAsync(P);


            }


        }




        private void conCall_Clicked(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;

            if (mi == null) return;

            MyBuyPoints.Item B = mi.BindingContext as MyBuyPoints.Item;

            if (B == null) return;

            // ID 0 marks an entry that is not a real buy point, so nothing is called.
            if (B.BuyPointID == 0) return;

            Instance.CallTo(B.Phone);




        }

        async private void conView_Clicked(object sender, EventArgs e)
        {

            MenuItem menuitem = sender as MenuItem;

            if (menuitem == null) return;

            MyBuyPoints.Item B = menuitem.BindingContext as MyBuyPoints.Item;

            if (B == null) return;

            int _bID = B.BuyPointID;

            if (_bID == 0) return;


            BuyPointView P = new BuyPointView(_bID);

            await Navigation.PushModalAsync(P);




        }

        async private void conSite_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;

            if (menuitem == null) return;

            MyBuyPoints.Item B = (MyBuyPoints.Item)menuitem.BindingContext;

            // An empty or missing address shows an error instead of opening a page.
            if (String.IsNullOrEmpty(B.WebSite))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
                return;
            }

            Instance.GoToUrl(B.WebSite);

           



        }

        /// <summary>
        /// Forces a new request with the current pickers and buy point. The search text is applied
        /// again when BindData runs.
        /// </summary>
        private void btnRefresh_Clicked(object sender, EventArgs e)
        {
            LoadData();
        }
    }
}
