namespace peltanix.Views.Handy
{
    using peltanix.Controls;
    using peltanix.Core;
    using peltanix.Core.Dms;
    using peltanix.Core.Exceptions;
    using peltanix.ViewModels;
    using peltanix.Views.Signature;
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     Stellt die EditCreateZeiteintragPage dar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class EditCreateZeiteintragPageHandy : BasePage
    {
        /// <summary>
        ///     Erstellt die Zeilenvorlage für Positionen mit einer Menge in Stunden.
        /// </summary>
        private DataTemplate CreateStundenTemplate()
        {
            return CreateMengeTemplate("h");
        }

        /// <summary>
        ///     Erstellt die Zeilenvorlage für Positionen mit einer Menge in Kilometern.
        /// </summary>
        private DataTemplate CreateKilometerTemplate()
        {
            return CreateMengeTemplate("km");
        }

        /// <summary>
        ///     Erstellt eine Zeile mit Auswahlbild, Bezeichnung, Mengenfeld und Einheit.
        /// </summary>
        private DataTemplate CreateMengeTemplate(string einheit)
        {
            // The factory runs once per cell, so every row gets its own views, and GetConverter
            // runs each time a cell is built rather than once.
            return new DataTemplate(() =>
            {
                var auswahlBild = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                auswahlBild.SetBinding(Image.SourceProperty, new Binding("Selected", converter: GetConverter("SelectedToImage")));

                var bezeichnung = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                bezeichnung.SetBinding(Label.TextProperty, "Bezeichnung");

                var menge = new NumericEntry
                {
                    Keyboard = Keyboard.Numeric,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 60
                };
                // Menge is a double and the entry holds text, so the converter translates in both
                // directions.
                menge.SetBinding(Entry.TextProperty, new Binding("Menge", converter: GetConverter("DoubleToString")));
                // Ties editing to selection, so a quantity can only be changed for a selected
                // item.
                menge.SetBinding(VisualElement.IsEnabledProperty, "Selected");

                // The unit is fixed text for the whole template, not bound to the item.
                var einheitLabel = new Label
                {
                    Text = einheit,
                    VerticalTextAlignment = TextAlignment.Center
                };

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { auswahlBild, bezeichnung, menge, einheitLabel }
                    }
                };
            });
        }

        /// <summary>
        ///     Sucht einen Konverter in den Ressourcen der Seite bzw. der Anwendung.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            // Page resources are searched first, so a converter defined on the page overrides one
            // with the same key in the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            // Null is returned when the key is missing or the resource is not an IValueConverter;
            // the binding then passes the raw value through unconverted.
            return null;
        }
    }
}
