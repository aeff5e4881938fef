using peltanix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPageHandy : BasePage {
        DataTemplate CreateMitarbeiterTemplate() {
            // A fresh label is built for every cell the list creates.
            return new DataTemplate(() => {
                var nameLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "MitarbeiterName");

                return new ViewCell { View = nameLabel };
            });
        }

        DataTemplate CreatePositionTemplate() {
            return new DataTemplate(() => {
                var rowLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };

                var selectedImage = new Image {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                selectedImage.SetBinding(Image.SourceProperty, new Binding("Selected", converter: FindConverter("SelectedToImage")));
                rowLayout.Children.Add(selectedImage);

                // NoWrap keeps a long description on one line so the row height stays fixed.
                var bezeichnungLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                bezeichnungLabel.SetBinding(Label.TextProperty, "Bezeichnung");
                rowLayout.Children.Add(bezeichnungLabel);

                var mengeEntry = new NumericEntry {
                    Keyboard = Keyboard.Numeric,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60
                };
                // DoubleToString converts between the double Menge and the entry text in both
                // directions.
                mengeEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: FindConverter("DoubleToString")));
                // Binds IsEnabled straight to Selected, so the hours field is editable only while
                // its item is ticked; unticking disables it but leaves the entered Menge value in
                // place.
                mengeEntry.SetBinding(VisualElement.IsEnabledProperty, "Selected");
                rowLayout.Children.Add(mengeEntry);

                var unitLabel = new Label {
                    Text = "h",
                    VerticalTextAlignment = TextAlignment.Center
                };
                rowLayout.Children.Add(unitLabel);

                return new ViewCell { View = rowLayout };
            });
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's, so a page-level
        /// converter shadows an app-wide one with the same key. Returns null when the key is
        /// missing or the resource is not an IValueConverter, and the binding then passes the raw
        /// value through.
        /// </summary>
        IValueConverter FindConverter(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
