/*
 * Builds a page for editing or creating a Zeiteintrag: the XAML supplies the layout, and the code
 * adds a Tätigkeit picker and the item templates for four allowance lists. The constructor first
 * loads the XAML, then places the picker in mainGrid and gives each list its template. Two lists
 * get rows with a quantity entry and a unit, one in hours and one in kilometres. The other two get
 * rows with only an image and a label. All templates get their converters from FindConverter,
 * which checks page resources first and then application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using peltanix.Controls;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCreateZeiteintragPage : BasePage
    {

      /// <summary>
      /// Created in the constructor rather than in XAML, so it is null until the constructor has
      /// run.
      /// </summary>
      public Picker taetigkeitPicker;

      public EditCreateZeiteintragPage()
        {
            // Must run first, because it assigns mainGrid and the four lists that the code below
            // uses.
            InitializeComponent();

                        taetigkeitPicker = new Picker
                        {
                          Title = "Tätigkeit", WidthRequest = 300
                        };
                        // The path is resolved against the page's BindingContext, and
                        // BindingMode.Default takes the picker property's own default mode.
                        taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex", BindingMode.Default));

            // Places the picker at column 1, row 1 of the grid.
            mainGrid.Children.Add(taetigkeitPicker,1,1);

            // The allowance lists take their rows from the templates below, which bind the members
            // ZulageVorlageModel has (Selected, Bezeichnung, Menge).
            zuschlagList.ItemTemplate = CreateHoursItemTemplate();
            manuellList.ItemTemplate = CreateKilometersItemTemplate();
            fixList.ItemTemplate = CreateSelectionItemTemplate();
            fixNachtList.ItemTemplate = CreateSelectionItemTemplate();
        }

        private DataTemplate CreateHoursItemTemplate()
        {
            return CreateQuantityItemTemplate("h");
        }

        private DataTemplate CreateKilometersItemTemplate()
        {
            return CreateQuantityItemTemplate("km");
        }

        private DataTemplate CreateQuantityItemTemplate(string unit)
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // views and bindings, and unit is captured from the call.
            return new DataTemplate(() =>
            {
                var selectedImage = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // If FindConverter returns null, the binding passes the raw Selected value to
                // Source.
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
                quantityEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: FindConverter("DoubleToString")));
                // Binding IsEnabled to Selected means the quantity can only be edited while the
                // row is selected.
                quantityEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Selected"));

                var unitLabel = new Label
                {
                    Text = unit,
                    VerticalTextAlignment = TextAlignment.Center
                };

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                row.Children.Add(selectedImage);
                row.Children.Add(descriptionLabel);
                row.Children.Add(quantityEntry);
                row.Children.Add(unitLabel);

                // The row shows its children left to right in the order they were added: image,
                // description, entry, unit.
                return new ViewCell { View = row };
            });
        }

        private DataTemplate CreateSelectionItemTemplate()
        {
            // The method group serves as the template factory, so CreateSelectionCell runs once
            // for each cell.
            return new DataTemplate(CreateSelectionCell);
        }

        private ViewCell CreateSelectionCell()
        {
            var image = new Image
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // The converter is looked up once per cell creation; a missing key gives a null
            // converter.
            image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: FindConverter("SelectedToImage")));

            var label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            label.SetBinding(Label.TextProperty, "Bezeichnung");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            layout.Children.Add(image);
            layout.Children.Add(label);

            return new ViewCell { View = layout };
        }

        private IValueConverter FindConverter(string key)
        {
            // Page resources are checked first, so a page key hides an application key with the
            // same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // If the key exists but its value is not an IValueConverter, this returns null
                // without checking the application resources.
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
