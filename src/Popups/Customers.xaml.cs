/*
 * Shows a searchable customer list in a popup and returns whether the user picked one. Confirm
 * opens the popup and waits on a task that the constructor's callback completes with true or
 * false. Tapping a row first writes the customer's account ID and display text into the shared
 * Instance.xTemp store, then confirms, so callers read the choice there once Confirm returns true.
 * Typing in the search box refilters the list.
 */
using System;
using System.Collections.Generic;
using LANTADEX.Classes;
using LANTADEX.Controls;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace LANTADEX.Popups
{
    public partial class Customers : PopupPage
    {
        private readonly Action<bool> setResultAction;

        public void CancelAttendanceClicked(object sender, EventArgs e)
        {
            // The result is reported before the popup closes, so an awaiting caller gets false
            // even while the close is still running.
            setResultAction?.Invoke(false);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }

        public void ConfirmAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(true);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }

        public Customers(Action<bool> setResultAction)
        {
            InitializeComponent();

            this.setResultAction = setResultAction;

            ListView.ItemsSource = MyCustomers.Instance();

            BindData();
        }

        public static async System.Threading.Tasks.Task<bool> Confirm(INavigation navigation)
        {
            var completionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();

            // TrySetResult means later callback calls are ignored instead of failing once the task
            // is already complete.
            var popup = new Customers(didConfirm => { completionSource.TrySetResult(didConfirm); });

            await navigation.PushPopupAsync(popup).ConfigureAwait(true);

            return await completionSource.Task;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MyCustomers.Item item = (MyCustomers.Item)e.Item;

            // Clearing first leaves only the current selection in the store.
            Instance.xTemp.Clear(); 

            Instance.xTemp.Add("CustAccID", item.AccID.ToString());
            // The display text is the name and tax ID separated by three spaces.
            Instance.xTemp.Add("CustName",  item.OrgNameJ + "   " + item.OrgTaxID);

            ConfirmAttendanceClicked(null, null);

        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindData();
        }

        private void BindData()
        {
            string Key = string.Empty ;
            if ( Search.Text == null )
            {
                Key = string.Empty; 
            }
            else
            {
                Key = Search.Text; 
            }

            List<MyCustomers.Item> NewItems = new List<MyCustomers.Item>(); 

            foreach (var myitems in MyCustomers.Instance())
            {
                // An empty key keeps every customer; otherwise a case-sensitive substring match on
                // tax ID or name keeps the row.
                if ((string.IsNullOrEmpty (Key)) ||(myitems.OrgTaxID.Contains(Key)))
                {
                    NewItems.Add(myitems);
                }
                else if (myitems.OrgNameJ.Contains(Key))
                {
                    NewItems.Add(myitems);
                }
            } 
            
            ListView.ItemsSource = NewItems ; 

        }


    }
}
