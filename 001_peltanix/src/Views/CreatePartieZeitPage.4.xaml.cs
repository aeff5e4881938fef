using peltanix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPage : BasePage
    {
        private DataTemplate CreateKilometerItemTemplate()
        {
            // The factory runs once per realized cell, so each row gets its own controls and
            // bindings against its own item.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var selectedImage = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                selectedImage.SetBinding(Image.SourceProperty, new Binding("Selected", converter: GetConverter("SelectedToImage")));
                layout.Children.Add(selectedImage);

                var descriptionLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));
                layout.Children.Add(descriptionLabel);

                var amountEntry = new NumericEntry
                {
                    Keyboard = Keyboard.Numeric,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60
                };
                // Menge is shown as text through the DoubleToString converter, which also handles
                // the way back from typed text to the number.
                amountEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: GetConverter("DoubleToString")));
                // The amount can only be edited while the row's Selected value is true; unselected
                // rows keep their amount visible but read-only.
                amountEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Selected"));
                layout.Children.Add(amountEntry);

                var unitLabel = new Label
                {
                    Text = "km",
                    VerticalTextAlignment = TextAlignment.Center
                };
                layout.Children.Add(unitLabel);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Same row as the kilometre template without the amount entry and unit, for lists that
        /// only select.
        /// </summary>
        private DataTemplate CreateSelectionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var selectedImage = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                selectedImage.SetBinding(Image.SourceProperty, new Binding("Selected", converter: GetConverter("SelectedToImage")));
                layout.Children.Add(selectedImage);

                var descriptionLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));
                layout.Children.Add(descriptionLabel);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Looks the converter up in the page's resources first, then the application's, so a
        /// page-level key shadows an application-level one. Returns null when neither has the key
        /// or the found value is not an IValueConverter, and the binding then passes the raw value
        /// through.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as IValueConverter;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;

            return null;
        }
    }
}
