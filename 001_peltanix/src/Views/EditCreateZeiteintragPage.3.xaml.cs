using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using peltanix.ViewModels;
using peltanix.Models;
using peltanix.Controls;
using Xamarin.Essentials;
using peltanix.Utility;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCreateZeiteintragPage : BasePage
    {
        public EditCreateZeiteintragPage()
        {
            InitializeComponent();
        }

        protected override void OnCancelClicked()
        {
            base.OnCancelClicked();

        }

        public void audioFileSelected()
        {
            DisplayAlert("info", "selected", "yeah");
        }

        private DataTemplate CreateHoursItemTemplate()
        {
            return CreateQuantityItemTemplate("h");
        }

        private DataTemplate CreateKilometersItemTemplate()
        {
            return CreateQuantityItemTemplate("km");
        }

        /// <summary>
        /// Builds a row template of marker, description, quantity and a fixed unit label; only the
        /// unit text differs between the hours and kilometre variants.
        /// </summary>
        private DataTemplate CreateQuantityItemTemplate(string unit)
        {
            // The factory runs once per realised cell, so each row gets its own controls and
            // bindings against its own item.
            return new DataTemplate(() =>
            {
                var selectedImage = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                selectedImage.SetBinding(Image.SourceProperty, new Binding("Selected", converter: FindConverter("SelectedToImage")));

                var descriptionLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));

                var quantityEntry = new NumericEntry
                {
                    Keyboard = Keyboard.Numeric,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60
                };
                // Menge is a double while Entry.Text is a string, so the DoubleToString converter
                // handles both directions of this binding.
                quantityEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: FindConverter("DoubleToString")));
                // Ties editability to the same Selected flag as the marker image, so a quantity
                // can only be typed into a selected row.
                quantityEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Selected"));

                var unitLabel = new Label
                {
                    Text = unit,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // Children are added in display order, left to right.
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(selectedImage);
                row.Children.Add(descriptionLabel);
                row.Children.Add(quantityEntry);
                row.Children.Add(unitLabel);

                return new ViewCell { View = row };
            });
        }

        /// <summary>
        /// Looks the converter up in the page's own resources first, then in the application's;
        /// returns null when neither has the key or the entry is not an IValueConverter, and the
        /// binding then passes values through unconverted.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }
            return null;
        }
    }
}
