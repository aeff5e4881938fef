using Xamarin.Forms;

namespace peltanix.Controls
{
    /// <summary>
    /// Toolbar item that can be hidden through a binding: it removes itself from its page's
    /// toolbar while IsVisible is false and puts itself back when it turns true.
    /// </summary>
    public class HideableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(HideableToolbarItem), true, propertyChanged: OnIsVisibleChanged);

        private Page _page;

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            _page = (Parent as Page) ?? _page;
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (HideableToolbarItem)bindable;
            if (item._page == null) return;
            if ((bool)newValue && !item._page.ToolbarItems.Contains(item))
                item._page.ToolbarItems.Add(item);
            else if (!(bool)newValue)
                item._page.ToolbarItems.Remove(item);
        }
    }
}
