/*
 * Android renderer for JalvevikSignaturePad. It hosts a native SignaturePadView and gives the
 * shared element delegates to that control's image and blank-state methods. Shared code then reads
 * the signature through the element, without touching the platform view.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using peltanix.Controls;
using DXamarin = Xamarin.Forms;

using Xamarin.Forms;
using Android.Text;
using peltanix.Droid.Controls;
using System.Security.Cryptography;

[assembly: ExportRenderer(typeof(JalvevikSignaturePad), typeof(DroidSignaturePadRenderer))]

namespace peltanix.Droid.Controls
{
    public class DroidSignaturePadRenderer : ViewRenderer<JalvevikSignaturePad, SignaturePadView>
    {
        /// <summary>
        /// Resolved through the CurrentActivity plugin on every access, rather than from the
        /// context passed to the constructor.
        /// </summary>
        private Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        public DroidSignaturePadRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<JalvevikSignaturePad> e)
        {
            base.OnElementChanged(e);

            // Builds the native pad only on first attachment; a reused renderer keeps its existing
            // control and hands it to the new element.
            if (Control == null && e.OldElement == null)
            {
                // Built on the activity's application context, not directly on the activity.
                var control = new SignaturePadView(CurrentContext.ApplicationContext);
                SetNativeControl(control);
            }
            if (e.NewElement != null && Control != null)
            {
                // Method groups are passed, so later element calls reach the live control. This
                // must follow SetNativeControl, or Control would still be null.
                Element.SetInternals(Control.GetImage);
                Element.SetInternalsBlank(Control.GetIsBlank);
            }
        }
    }
}
