/*
 * Renderer for NumericEntry that switches the native field to a numeric keyboard. It selects all
 * the text on focus, so typing replaces the old value.
 */
using Android.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(peltanix.Controls.NumericEntry), typeof(peltanix.Droid.Controls.NumericEntryDroid))]

namespace peltanix.Droid.Controls
{
    public  class NumericEntryDroid : EntryRenderer
    {
        public NumericEntryDroid(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            if ((Control != null))
            {
                // A decimal point is allowed, but without NumberFlagSigned no minus sign can be
                // typed.
                this.Control.InputType = InputTypes.ClassNumber |
                           InputTypes.NumberFlagDecimal;
                Control.SetSelectAllOnFocus(true);

            }
        }
    }
}
