// Stand-in for the ZXing.Net.Mobile.Forms package, which NuGet does not serve here: the camera
// barcode scanner view. The camera is a device, so the caller hands in a camera frame; the view
// decodes it with the real ZXing.Net and raises OnScanResult, as the scanner would.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>
        /// Takes one camera frame (BGRA32 pixels) and decodes it while the view is scanning.
        /// Returns the decoded result, or null when nothing is scanned.
        /// </summary>
        public Result ProcessFrame(byte[] pixels, int width, int height)
        {
            if (!IsScanning) return null;
            var reader = new BarcodeReaderGeneric();
            reader.Options.PureBarcode = Options.PureBarcode;
            Result result = reader.Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result != null) OnScanResult?.Invoke(result);
            return result;
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool PureBarcode { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}
