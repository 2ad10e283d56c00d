/*
 * Asks for a four-character code and returns whether it matched. Confirm pushes the popup, then
 * awaits a TaskCompletionSource that the constructor's callback completes. A wrong code clears and
 * refocuses the box, which leaves the popup open and the task still pending.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;


namespace LANTADEX.Popups
{
    public partial class PIN : Rg.Plugins.Popup.Pages.PopupPage
    {
        private readonly System.Action<bool> setResultAction;

        public PIN(System.Action<bool> setResultAction)
        {
            InitializeComponent();
            this.setResultAction = setResultAction;
            txtPIN.Focus();
        }

        public void CancelAttendanceClicked(object sender, EventArgs e)
        {
            setResultAction?.Invoke(false);
            Navigation.PopPopupAsync().ConfigureAwait(false);
        }
        public void ConfirmAttendanceClicked(object sender, EventArgs e)
        {
            // This is an exact, case-sensitive comparison with Instance.User.PIN, and only a match
            // completes the result with true.
            if (Instance.User.PIN.Equals(txtPIN.Text))
            {
            setResultAction?.Invoke(true);
            Navigation.PopPopupAsync().ConfigureAwait(false);
            }
            else
            {
                txtPIN.Text = string.Empty;
                txtPIN.Focus();
            }
        }

        public static async Task<bool> Confirm(INavigation navigation)
        {
            var completionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();

            // TrySetResult ignores any call after the first result has been set.
            var popup = new PIN(didConfirm => { completionSource.TrySetResult(didConfirm); });
            await navigation.PushPopupAsync(popup);

            return await completionSource.Task;
        }

        private void txtPIN_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is enabled only at exactly four characters: "123" disables it, "1234" enables it.
            btnOK.IsEnabled = txtPIN.Text.Length == 4;
        }
    }
}
