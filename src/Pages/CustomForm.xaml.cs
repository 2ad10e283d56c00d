/*
 * Loads a form item's content into a web view as soon as the page is built, binding the page to
 * the item. If the item has a link URL the view navigates there; otherwise HTML fetched by the
 * item's ID is rendered. Any failure is shown through Instance.Error.
 */
using static LANTADEX.Classes.MyForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Pages
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class CustomForm : ContentPage
	{
        private Classes.MyForms.Item senderItem;
        public CustomForm (Classes.MyForms.Item sender)
		{
			InitializeComponent ();
            senderItem = sender;

            BindingContext = sender;
            // The handler ignores its arguments, so passing nulls performs the first load.
            btnRefresh_Clicked(null, null);
        }

        public void Start(string html)
        {
            HtmlWebViewSource htm = new HtmlWebViewSource();
            htm.Html = html;
            wv.Source = htm;
        }
        private async void btnRefresh_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(senderItem.LinkUrl))
                {
                    wv.Source = senderItem.LinkUrl;
                }
                else
                {
                    // .Result blocks until the call finishes; any exception it raises is caught
                    // below.
                    var R = clsResult.Object(enUrlCommand.CustomForm, senderItem.ID.ToString()).Result;
                    if (!R.Successed) throw new Exception(R.Message);
                    // The page's HTML is read from the result's "Stack" value.
                    Start(R.Value("Stack"));
                }
            }
            catch(Exception ex)
            {
                await Instance.Error("ვერ ხერხდება გვერდის ჩატვირთვა." + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }
    }
}
