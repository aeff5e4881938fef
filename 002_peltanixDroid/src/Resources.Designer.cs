#pragma warning disable 1591

namespace peltanix.Droid {
    public partial class Resource {
        public partial class Style
        {
                // aapt resource value: 2131165225
            public static int RtlOverlay_Widget_AppCompat_ActionButton_Overflow = 2131165225;
            
            static Style()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style()
            {
            }
        }
    }
}
#pragma warning restore 1591
