using peltanix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCreateZeiteintragPage : BasePage
    {
        public EditCreateZeiteintragPage()
        {
            InitializeComponent();
        }

        private sealed partial class jn
        {
            internal object LoadDataTemplate()
            {
                return CreateSelectionCell(parentValues);
            }
        }

        private sealed class jo
        {
            internal object[] parentValues;
            internal EditCreateZeiteintragPage root;

            internal object LoadDataTemplate()
            {
                return CreateSelectionCell(parentValues);
            }
        }

        /// <summary>
        /// Builds one list cell: a selection-state image bound to "Selected" and a single-line
        /// label bound to "Bezeichnung", side by side.
        /// </summary>
        private static ViewCell CreateSelectionCell(object[] parentValues)
        {
            var image = new Image
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // The converter is looked up once per cell creation; a missing key gives a null
            // converter, while a value that is not an IValueConverter throws InvalidCastException
            // here.
            image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: (IValueConverter)FindResource(parentValues, "SelectedToImage")));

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

        /// <summary>
        /// Searches the given parents in array order and returns the first match, so a nearer entry
        /// shadows later ones.
        /// </summary>
        private static object FindResource(object[] parents, string key)
        {
            if (parents != null)
            {
                foreach (var parent in parents)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                    if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
                        return applicationValue;
                }
            }

            // Falls back to the running application's resources when no parent holds the key or
            // parents is null.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var currentValue))
                return currentValue;

            // Null when the key is found nowhere.
            return null;
        }
    }
}
