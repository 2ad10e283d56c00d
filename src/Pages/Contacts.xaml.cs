/*
 * A contact search page: once the query reaches three characters, it sends it to a remote command
 * and binds the JSON result to a list. Each row offers actions: call the phone, open the website,
 * or pick one of the linked contact people from an action sheet and call them. When Instance.TaxID
 * equals a fixed value, tapping a row rebuilds the toolbar. For rows of one type, the tap adds a
 * button and stores the row in SelectedContact, which the button's handler reads to open FinTrans.
 * So the tap must come before the button click.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contacts : ContentPage
	{
        /// <summary>
        /// Replaced on each qualifying tap. ToolbarItems is cleared first, so at most one such
        /// button is shown.
        /// </summary>
        ToolbarItem TransItem;
        /// <summary>
        /// Result row deserialized from the search response; the Has* flags are derived from the
        /// fields, and HasContacts is false when the count is zero.
        /// </summary>
        public class Contact
        {
            public int ObjectID { get; set; }
            public string TypeID { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string AddressP { get; set; }
            public string WebSite { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
            public string Extra { get; set; }
            public int Contacts { get; set; }
            public bool HasAddressP { get => !string.IsNullOrEmpty(AddressP); }
            public bool HasWebSite { get => !string.IsNullOrEmpty(WebSite); }
            public bool HasEmail { get => !string.IsNullOrEmpty(Email); }
            public bool HasExtra { get => !string.IsNullOrEmpty(Extra); }
            public bool HasContacts { get => (Contacts != 0); }
            public string ContactsStr { get => Contacts.ToString() + " კონტაქტი"; }

        }
        /// <summary>
        /// Set only by ListView_ItemTapped; while null, btnTrans_Clicked does nothing.
        /// </summary>
        Contact SelectedContact = null;
        public Contacts()
		{
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning to the page refocuses the
            // search box.
            Search.Focus();
        }

        private void conCall_Clicked(object sender, EventArgs e)
        {
            // Menu items carry their row as BindingContext; any other sender or context is ignored
            // silently.
            var mi = sender as MenuItem; if (mi == null) return;
            var item = mi.BindingContext as Contact;
            if (item == null) return;
            Instance.CallTo(item.Phone);
        }
        private async void conSite_Clicked(object sender, EventArgs e)
        {
            var menuitem = sender as MenuItem; if (menuitem == null) return;
            Contact item = (Contact)menuitem.BindingContext; 
            // A null or empty website shows an error instead of navigating.
            if (string.IsNullOrEmpty(item.WebSite))
            {
                await Instance.Error("ვებ-გვერდი არ არის მითითებული");
            }
            else
            {
                Instance.GoToUrl(item.WebSite);
            }
        }
        private async void btnTrans_Clicked(object sender, EventArgs e)
        {
            if (SelectedContact == null) return;
            // Repeats the tax ID gate from ListView_ItemTapped, so the handler does nothing for
            // other tax IDs even if the button exists.
            if (!Instance.TaxID.Equals("404928673")) return;
            FinTrans newPage = new FinTrans("1210-1", SelectedContact.Code, SelectedContact.Name);
            await Navigation.PushAsync(newPage);
        }
        private async void Search_SearchButtonPressed(object sender, EventArgs e)
        {
            // The length is not trimmed here, unlike in Search_TextChanged: "ab " (length 3) is
            // searched, yet the hint label stays visible.
            if(Search.Text.Length < 3)
            {
                frmFooter.IsVisible = false;
                frmResult.IsVisible = false;
                lblAction.IsVisible = true;
            }
            else
            {
                // Waits synchronously for the remote search before continuing.
                var res = clsResult.Object(enUrlCommand.Contacts, Search.Text).Result;
                if (!res.Successed)
                {
                    frmFooter.IsVisible = false;
                    frmResult.IsVisible = false;
                    // Both frames are hidden before the error shows, so a failed search never
                    // leaves the previous results on screen.
                    await Instance.Error(res.Message);
                    return;
                }
                // The list comes from the Items JSON, while the footer count comes from the rows
                // of res.Table, a separate part of the same response.
                ListView.ItemsSource = JsonConvert.DeserializeObject<List<Contact>>(res.Items.ToString());
                footerCount.Text = res.Table.Rows.Count.ToString();
                frmFooter.IsVisible = true;
                frmResult.IsVisible = true;
            }
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Search.Text.Trim().Length<3)
            {
                lblAction.IsVisible = true;
            }
            else
            {
                lblAction.IsVisible = false;
            }
        }

        private async void Contacts_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button; if (btn == null) return;
            Contact item = btn.BindingContext as Contact;
            if (item == null) return;
            if (item.ObjectID == 0) return;
            // The object id is sent with an "@" prefix, e.g. 57 becomes "@57".
            var res = clsResult.Object(enUrlCommand.FindContact, "@" + item.ObjectID.ToString()).Result;
            if (!res.Successed)
            {
                await Instance.Error(res.Message);
                return;
            }
            DataTable dt = res.Table;
            // One entry per row, in row order, taken from the Contact column.
            string[] items = new string[dt.Rows.Count];
            int i = 0;
            foreach (DataRow row in dt.Rows)
            {
                items[i] = row["Contact"].ToString(); i++;
            }
            string action = await DisplayActionSheet("ვის დავურეკოთ?", null, null, items);
            // Null means the sheet was dismissed without a choice.
            if (action == null) return;

            // Matches by display text, and the first equal row wins, so two people with the same
            // name both dial the first one's phone.
            foreach (DataRow row in dt.Rows)
            {
                if (action.Equals(row["Contact"].ToString()))
                {
                    Instance.CallTo(row["Phone"].ToString());
                    break;
                }
            }

        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!Instance.TaxID.Equals("404928673")) return;
            ToolbarItems.Clear();
            Contact contact = e.Item as Contact;
            // Only this TypeID gets the toolbar button; any other type leaves the toolbar empty
            // and clears the selection.
            if (contact.TypeID.Equals("ორგანიზაცია"))
            {
                TransItem = new ToolbarItem();
                TransItem.Text = "ჩარიცხვა";
                TransItem.Priority = 0;
                TransItem.Order = ToolbarItemOrder.Primary;
                // Each tap creates a new item with its own handler; the previous item was already
                // removed by ToolbarItems.Clear().
                TransItem.Clicked += btnTrans_Clicked;
                ToolbarItems.Add(TransItem);
                SelectedContact = contact;
            }
            else
            {
                TransItem = null;
                SelectedContact = null;
            }
        }
    }
}
