/*
 * Shows the message history between the signed-in user and one chat contact. Each time the page
 * appears, LoadData fills the shared message cache on Instance if it is still empty, stopping
 * after reporting a failed request. BindData then filters the cached messages down to this
 * conversation, binds them and scrolls to the newest one after a short delay.
 */
using LANTADEX.Classes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatMessages : ContentPage

    {
        /// <summary>
        /// The contact whose conversation is shown; BindData matches its Members text and ChatId
        /// against message sender and receiver ids.
        /// </summary>
        LANTADEX.Classes.MyChatMembers.Item currentMember;
        /// <summary>
        /// LoadData does nothing until this is true; the constructor sets it only after
        /// currentMember is stored.
        /// </summary>
        bool Loaded = false;
        public ChatMessages(LANTADEX.Classes.MyChatMembers.Item it)
        {
            InitializeComponent();
            currentMember = it;
            Title = it.ChatName;
            Loaded = true;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();
        }







        private async void LoadData()
        {
            if (!Loaded) return;

            // Messages are fetched once and kept on Instance, so later appearances reuse the
            // cached list without a new request.
            if (Instance.xChatMessages == null)
            {
                clsResult R = await clsResult.Object(enUrlCommand.ChatMessages, string.Empty);
                if (!R.Successed)
                {
                    await Instance.Error(R.Message);
                    return;
                }
                Instance.xChatMessages = LANTADEX.Classes.MyChatMessages.Instance(R.Items);

            }
            BindData();

        }
        private async void BindData()
        {
            // Clearing the source first leaves the list empty if the cache is still null.
            ListViewMessages.ItemsSource = null;
            if (Instance.xChatMessages == null) return;
            List<LANTADEX.Classes.MyChatMessages.Item> list = new List<LANTADEX.Classes.MyChatMessages.Item>();

            foreach (LANTADEX.Classes.MyChatMessages.Item m in Instance.xChatMessages)
            {
                // Only messages whose ChatId is 0 are considered; every other message is skipped.
                if (m.ChatId == 0)
                {
                    // The first check compares the contact's Members text with the sender or
                    // receiver id as a string. The second check below compares ChatId directly,
                    // and only for a message the first did not take, so none is added twice.
                    if ((m.FromId.ToString() == currentMember.Members && m.ToId == Instance.User.UserId)
                        ||(m.FromId==Instance.User.UserId && m.ToId.ToString()==currentMember.Members))
                    {
                        list.Add(m);
                    }
                    else if ((m.FromId == currentMember.ChatId && m.ToId == Instance.User.UserId)
                        || (m.FromId == Instance.User.UserId && m.ToId == currentMember.ChatId))
                    {
                        list.Add(m);
                    }
                }

            }
            ListViewMessages.ItemsSource = list;

            // After this loop, last holds the final item of the filtered list, which is the one
            // scrolled to; last stays null when no message matches.
            LANTADEX.Classes.MyChatMessages.Item last = null;
            foreach(LANTADEX.Classes.MyChatMessages.Item i in list)
            {
                last = i;
            }

            await Task.Delay(500);
            Device.BeginInvokeOnMainThread(() =>
            {
                ListViewMessages.ScrollTo(last, ScrollToPosition.End, true);
            });

          
        }

        private void ListViewMessages_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }
    }
}
