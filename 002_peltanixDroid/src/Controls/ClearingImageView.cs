/*
 * Shows a bitmap and, each time a new one is set, recycles, disposes and forgets the previous one,
 * then forces a garbage collection.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace peltanix.Droid.Controls
{
    public class ClearingImageView : ImageView
    {
        private Bitmap imageBitmap;

        public ClearingImageView(Context context) : base(context) { }

        public override void SetImageBitmap(Bitmap bm)
        {
            // The new bitmap is handed to the view first, so the old one is no longer drawn when
            // it is recycled.
            base.SetImageBitmap(bm);
            if (imageBitmap != null)
            {
                imageBitmap.Recycle();
                imageBitmap.Dispose();
            }
            imageBitmap = bm;
            System.GC.Collect();
        }

        public ClearingImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ClearingImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }
}
