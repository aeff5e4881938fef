// Stand-in for the ZXing.Net.Mobile.Forms package: there is no camera; when the scanner page
// appears it "scans" the code given in the environment variable PELTANIX_SCAN_CODE (as EAN-13).
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
    }

    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        /// <summary>
        /// Nothing to focus without a camera.
        /// </summary>
        public void AutoFocus()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            var code = Environment.GetEnvironmentVariable("PELTANIX_SCAN_CODE");
            if (!string.IsNullOrEmpty(code))
            {
                OnScanResult?.Invoke(new Result(code, null, null, BarcodeFormat.EAN_13));
            }
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
