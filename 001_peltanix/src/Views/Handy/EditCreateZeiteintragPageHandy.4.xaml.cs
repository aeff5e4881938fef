using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using peltanix.Converters;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCreateZeiteintragPageHandy : BasePage
    {
        // Row of a selection list: selection image followed by the item's name.
        private DataTemplate CreateSelectableItemTemplate()
        {
            // The factory runs once per row, so each cell gets its own layout, image and label.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var image = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // Binds to "Selected" on each item; with a null converter the raw value is passed
                // to Source unconverted.
                image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: FindConverter("SelectedToImage")));
                layout.Children.Add(image);

                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                label.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Looks the key up in the page's own resources first, then in the application's, so a
        /// page-level converter overrides an app-wide one with the same key. Returns null when
        /// neither dictionary holds the key or the entry is not an IValueConverter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
