/*
 * A popup that returns a yes or no answer through a callback and shows the text of each scanned
 * code in a label. Confirm pushes the popup and awaits a TaskCompletionSource, which either button
 * completes before it pops the popup.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace LANTADEX.Popups
{
    public partial class Camera
    {
        private readonly Action<bool> setResultAction;


        public Camera(Action<bool> setResultAction)
        {
            InitializeComponent();
            this.setResultAction = setResultAction;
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

            var completionSource = new TaskCompletionSource<bool>();
            // TrySetResult keeps only the first answer, so a second tap does not throw.
            var popup = new Camera(didConfirm => { completionSource.TrySetResult(didConfirm); });
            await navigation.PushPopupAsync(popup);
            return await completionSource.Task;
            
        }

        private void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            // The label update is sent to the main thread because UI elements must be changed
            // there.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblResult.Text = result.Text;
            });
        }
    }
}
