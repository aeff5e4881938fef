/*
 * Extends the ZXing Forms scanner view with a bindable Info property holding a CameraInfo, which
 * carries a camera id, torch flag and analyzing flag.
 */
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace peltanix.Controls
{
    public class CameraInfo
    {
        public int CameraId { get; set; }
        public bool TorchOn { get; set; }
        public bool Analyzing { get; set; } = true;
    }

    public class CameraScannerView : ZXingScannerView
    {
        public CameraInfo Info
        {
            get { return (CameraInfo)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        /// <summary>
        /// Info reads null until set or bound, and one-way binding sends source changes to the view
        /// only.
        /// </summary>
        public static readonly BindableProperty InfoProperty =
            BindableProperty.Create(propertyName: "Info",
            returnType: typeof(CameraInfo),
            declaringType: typeof(CameraScannerView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay, null);
    }
}
