/*
 * Shows each value of Instance.xTemp as a label and lets the user accept or cancel. Confirm pushes
 * the popup and awaits a TaskCompletionSource, which either button completes through the
 * constructor's callback.
 */
using System;

using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;

namespace LANTADEX.Popups
{
    public partial class PrintPreview : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly System.Action<bool> setResultAction;

        public PrintPreview(System.Action<bool> setResultAction)
        {
            InitializeComponent();
            this.setResultAction = setResultAction;
            // Labels follow the enumeration order of Instance.xTemp.Values, and an empty
            // collection gives a popup with no lines.
            foreach (string label in Instance.xTemp.Values)
                Lines.Children.Add(new Label { Text = label });
        }

        public void CancelAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(false);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }
        public void ConfirmAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(true);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }

        public static async Task<bool> Confirm(INavigation navigation)
        {
            var completionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();

            var popup = new PrintPreview(didConfirm => { completionSource.TrySetResult(didConfirm); });
            await navigation.PushPopupAsync(popup);

            // This completes when a button is pressed, before the popup has finished closing,
            // because popping is not awaited.
            return await completionSource.Task;
        }
    }
}
