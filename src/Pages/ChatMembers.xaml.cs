/*
 * Shows a page listing chat members and opens a chat for the member that is tapped. The member
 * list is fetched from the server only while the shared Instance.xChatMembers cache is empty, so
 * later visits reuse the cached list.
 */
using LANTADEX.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMembers : ContentPage
    {
        /// <summary>
        /// Set at the end of the constructor, so LoadData does nothing until the page's controls
        /// exist.
        /// </summary>
        bool Loaded = false;

        public ChatMembers()
        {
            InitializeComponent();
            Title = "ჩატი";
            Loaded = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();           
        }

        private async void LoadData()
        {
            if (Loaded == false) return;

            if (Instance.xChatMembers == null)
            {
                // On failure an error is shown and the list stays unbound.
                clsResult R = await clsResult.Object(enUrlCommand.ChatMembers, string.Empty);
                if (R.Successed == false)
                {
                    await Instance.Error(R.Message);
                    return;
                }
                Instance.xChatMembers = MyChatMembers.Instance(R.Items);
            }

            BindData();
        }

        private void BindData()
        {
            // Clearing first makes the ListView refresh even when the same cached collection is
            // assigned again.
            ListViewMembers.ItemsSource = null;

            if (Instance.xChatMembers == null) return;
            ListViewMembers.ItemsSource = Instance.xChatMembers;

        }

        private void ListViewMembers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MyChatMembers.Item Item = (MyChatMembers.Item)e.Item;
            ChatMessages Pg = new ChatMessages(Item);
            this.Navigation.PushAsync(Pg);
        }
    }
}
