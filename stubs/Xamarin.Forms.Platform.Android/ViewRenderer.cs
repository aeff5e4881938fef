// Stand-in for the renderer base types of Xamarin.Forms' Android platform: a renderer pairs a Forms
// element with a native Android view. The headless platform creates the registered renderers of shown
// pages and calls SetElement, which runs OnElementChanged.
using System;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class ViewRenderer<TView, TNativeView> : IVisualElementRenderer
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.SizeChanged -= OnElementSizeChanged;
            Element = (TView)element;
            if (Element != null)
                Element.SizeChanged += OnElementSizeChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            LayoutControl();
        }

        private void OnElementSizeChanged(object sender, EventArgs e) => LayoutControl();

        // The native view gets the element's size in pixels once the element has one (e.g. from element.Layout).
        private void LayoutControl()
        {
            if (Control == null || Element == null || Element.Width <= 0 || Element.Height <= 0)
                return;
            var scale = Device.Info.ScalingFactor;
            Control.Layout(0, 0, (int)(Element.Width * scale), (int)(Element.Height * scale));
        }
    }
}
