// Stand-in for Xamarin.Forms.Platform.Android.EntryRenderer: an Entry shown as an EditText.
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // Unlike Xamarin.Forms, no Entry property reaches the EditText.
            if (Control == null && e.NewElement != null)
                SetNativeControl(new EditText(Context));
            base.OnElementChanged(e);
        }
    }
}
