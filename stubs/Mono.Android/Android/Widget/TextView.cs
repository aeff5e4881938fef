// Stand-in for Android.Widget.TextView and EditText: keyboard type and select-all-on-focus.
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        /// <summary>
        /// A plain TextView starts as ClassText here; on Android it starts with no input type.
        /// </summary>
        public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;

        public bool SelectAllOnFocus { get; private set; }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
            SelectAllOnFocus = selectAllOnFocus;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}
