/*
 * Builds, in code, a page for creating or editing a time entry. InitializeComponent registers four
 * converters as page resources and builds a scrolling layout. That layout has mainGrid, holding
 * the employee, date, whole-day toggle, start/end times or hours, business case and note, and
 * below it four allowance lists. Every control binds by property path to the page's binding
 * context. The constructor adds the activity picker only after InitializeComponent has assigned
 * mainGrid. The row templates look up their converters when each cell is created.
 */
using System.ComponentModel;
using peltanix.Controls;
using peltanix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy
{
    /// <summary>
    ///     Stellt die EditCreateZeiteintragPage dar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class EditCreateZeiteintragPageHandy : BasePage
    {
        public Picker taetigkeitPicker;

        private Grid mainGrid;

        public EditCreateZeiteintragPageHandy ()
        {
            // Must run first: it assigns mainGrid, which the next lines use, so reversing the
            // order would throw a NullReferenceException.
            InitializeComponent ();
            taetigkeitPicker = new Picker() { Title = "Tätigkeit", WidthRequest = 300 };
            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex"));
            // Places the picker at column 1, row 1. Column 0 of mainGrid has zero width, so column
            // 1 is the first visible column.
            mainGrid.Children.Add(taetigkeitPicker,1,1);
        }

        private void InitializeComponent()
        {
            var invertedBool = new InvertedBool();
            var selectedToImage = new SelectedToImage();
            var invertedListCountConverter = new InvertedListCountConverter();
            var doubleToString = new DoubleToString();

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("InvertedBool", invertedBool);
            resources.Add("SelectedToImage", selectedToImage);
            resources.Add("InvertedListCountConverter", invertedListCountConverter);
            resources.Add("DoubleToString", doubleToString);

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.Android:
                case Device.UWP:
                    Padding = new Thickness(0, 10, 0, 0);
                    break;
            }

            var accentColor = Color.FromRgb(62, 120, 179);

            var saveItem = new ToolbarItem
            {
                Name = "Speichern",
                IconImageSource = ImageSource.FromFile("Save.png")
            };
            saveItem.SetBinding(MenuItem.CommandProperty, "Save");
            ToolbarItems.Add(saveItem);

            var rootGrid = new Grid { Margin = new Thickness(20) };
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            var scrollView = new ScrollView();
            var contentStack = new StackLayout();

            mainGrid = new Grid { StyleId = "mainGrid", RowSpacing = 15 };
            for (int i = 0; i < 8; i++)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Employee
            var mitarbeiterGrid = new Grid();
            Grid.SetColumn(mitarbeiterGrid, 1);
            mitarbeiterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mitarbeiterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var mitarbeiterLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = accentColor
            };
            mitarbeiterLabel.SetBinding(Label.TextProperty, "MitarbeiterNamen");
            mitarbeiterGrid.Children.Add(mitarbeiterLabel);

            var changeMitarbeiterButton = new Button
            {
                Text = "Ändern",
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(changeMitarbeiterButton, 1);
            changeMitarbeiterButton.SetBinding(Button.CommandProperty, "SelectMitarbeiter");
            changeMitarbeiterButton.SetBinding(VisualElement.IsVisibleProperty, "Create");
            mitarbeiterGrid.Children.Add(changeMitarbeiterButton);
            mainGrid.Children.Add(mitarbeiterGrid);

            // Date
            var datePicker = new DatePicker { Format = "D" };
            Grid.SetColumn(datePicker, 1);
            Grid.SetRow(datePicker, 3);
            datePicker.SetBinding(DatePicker.DateProperty, "StartDate");
            mainGrid.Children.Add(datePicker);

            // Whole day
            var ganzerTagStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(ganzerTagStack, 1);
            Grid.SetRow(ganzerTagStack, 4);
            ganzerTagStack.SetBinding(VisualElement.IsVisibleProperty, "HasEnde");

            var ganzerTagImage = new Image
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                IsOpaque = true
            };
            ganzerTagImage.SetBinding(Image.SourceProperty, "Arbeitszeit.GanzerTag", converter: selectedToImage);
            var ganzerTagTap = new TapGestureRecognizer();
            ganzerTagTap.SetBinding(TapGestureRecognizer.CommandProperty, "Arbeitszeit.ToggleGanzerTag");
            ganzerTagImage.GestureRecognizers.Add(ganzerTagTap);
            ganzerTagStack.Children.Add(ganzerTagImage);

            var ganzerTagButton = new Button { Text = "Ganzer Tag", BackgroundColor = Color.White };
            ganzerTagButton.SetBinding(Button.CommandProperty, "Arbeitszeit.ToggleGanzerTag");
            ganzerTagStack.Children.Add(ganzerTagButton);
            mainGrid.Children.Add(ganzerTagStack);

            // Times
            var zeitGrid = new Grid();
            Grid.SetColumn(zeitGrid, 1);
            Grid.SetRow(zeitGrid, 5);
            zeitGrid.SetBinding(VisualElement.IsVisibleProperty, "Arbeitszeit.GanzerTag", converter: invertedBool);

            var vonBisGrid = new Grid();
            vonBisGrid.SetBinding(VisualElement.IsVisibleProperty, "KeineVonBisZeitNurStunden", converter: invertedBool);

            var anfangStack = new StackLayout();
            var anfangLabel = new Label { Text = "Anfang", TextColor = accentColor };
            anfangStack.Children.Add(anfangLabel);

            var startTimePicker = new TimePicker
            {
                Format = "t",
                WidthRequest = 145,
                HorizontalOptions = LayoutOptions.Start
            };
            startTimePicker.SetBinding(TimePicker.TimeProperty, "StartTime");
            anfangStack.Children.Add(startTimePicker);

            var vonButtonsGrid = new Grid();
            var decVonButton = new Button { Text = "◀", TextColor = accentColor, BackgroundColor = Color.White };
            decVonButton.SetBinding(Button.CommandProperty, "DecVon");
            vonButtonsGrid.Children.Add(decVonButton);

            var incVonButton = new Button
            {
                Text = "▶",
                TextColor = accentColor,
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 2)
            };
            Grid.SetColumn(incVonButton, 1);
            incVonButton.SetBinding(Button.CommandProperty, "IncVon");
            vonButtonsGrid.Children.Add(incVonButton);
            anfangStack.Children.Add(vonButtonsGrid);
            vonBisGrid.Children.Add(anfangStack);

            var endeStack = new StackLayout();
            Grid.SetColumn(endeStack, 1);
            var endeLabel = new Label { Text = "Ende", TextColor = accentColor, Margin = new Thickness(3, 0, 0, 0) };
            endeStack.Children.Add(endeLabel);

            var addEndeButton = new Button { Text = "Ende eintragen", BackgroundColor = Color.White };
            addEndeButton.SetBinding(Button.CommandProperty, "AddEnde");
            addEndeButton.SetBinding(VisualElement.IsVisibleProperty, "HasEnde", converter: invertedBool);
            endeStack.Children.Add(addEndeButton);

            var endTimePicker = new TimePicker
            {
                Format = "HH:mm",
                WidthRequest = 145,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(endTimePicker, 1);
            endTimePicker.SetBinding(TimePicker.TimeProperty, "EndTime");
            endTimePicker.SetBinding(VisualElement.IsVisibleProperty, "HasEnde");
            endeStack.Children.Add(endTimePicker);

            var bisButtonsGrid = new Grid();
            bisButtonsGrid.SetBinding(VisualElement.IsVisibleProperty, "HasEnde");
            var decBisButton = new Button
            {
                Text = "◀",
                TextColor = accentColor,
                BackgroundColor = Color.White,
                Margin = new Thickness(2, 0, 0, 0)
            };
            decBisButton.SetBinding(Button.CommandProperty, "DecBis");
            bisButtonsGrid.Children.Add(decBisButton);

            var incBisButton = new Button { Text = "▶", TextColor = accentColor, BackgroundColor = Color.White };
            Grid.SetColumn(incBisButton, 1);
            incBisButton.SetBinding(Button.CommandProperty, "IncBis");
            bisButtonsGrid.Children.Add(incBisButton);
            endeStack.Children.Add(bisButtonsGrid);
            vonBisGrid.Children.Add(endeStack);
            zeitGrid.Children.Add(vonBisGrid);

            // Hours only
            var stundenStack = new StackLayout();
            stundenStack.SetBinding(VisualElement.IsVisibleProperty, "KeineVonBisZeitNurStunden");
            var stundenLabel = new Label { Text = "Stunden:" };
            stundenStack.Children.Add(stundenLabel);

            var stundenEntry = new NumericEntry
            {
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60
            };
            Grid.SetRow(stundenEntry, 1);
            stundenEntry.SetBinding(Entry.TextProperty, "Stunden", converter: doubleToString);
            stundenEntry.SetBinding(VisualElement.IsEnabledProperty, "Selected");
            stundenStack.Children.Add(stundenEntry);
            zeitGrid.Children.Add(stundenStack);
            mainGrid.Children.Add(zeitGrid);

            // Business case
            var geschaeftsfallGrid = new Grid();
            Grid.SetColumn(geschaeftsfallGrid, 1);
            Grid.SetRow(geschaeftsfallGrid, 6);
            geschaeftsfallGrid.SetBinding(VisualElement.IsVisibleProperty, "GeschaeftsfallIdVisible");
            geschaeftsfallGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            geschaeftsfallGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            geschaeftsfallGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            geschaeftsfallGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var geschaeftsfallEntry = new Entry { Placeholder = "Geschäftsfall", Keyboard = Keyboard.Numeric };
            geschaeftsfallEntry.SetBinding(Entry.TextProperty, "GeschaeftsfallId");
            geschaeftsfallGrid.Children.Add(geschaeftsfallEntry);

            var searchButton = new Button { Text = "Suchen" };
            Grid.SetColumn(searchButton, 1);
            searchButton.SetBinding(Button.CommandProperty, "SelectGeschaeftsfall");
            searchButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            geschaeftsfallGrid.Children.Add(searchButton);

            var betreffLabel = new Label { TextColor = Color.Gray, LineBreakMode = LineBreakMode.NoWrap };
            Grid.SetRow(betreffLabel, 1);
            Grid.SetColumnSpan(betreffLabel, 2);
            betreffLabel.SetBinding(Label.TextProperty, "GeschaeftsfallBetreff");
            geschaeftsfallGrid.Children.Add(betreffLabel);
            mainGrid.Children.Add(geschaeftsfallGrid);

            // Note
            var notizStack = new StackLayout();
            Grid.SetColumn(notizStack, 1);
            Grid.SetRow(notizStack, 7);
            var notizLabel = new Label { Text = "Notiz:" };
            notizStack.Children.Add(notizLabel);

            var notizBackground = new StackLayout { BackgroundColor = Color.White };
            var notizFrame = new Frame
            {
                BorderColor = Color.Silver,
                Padding = new Thickness(0),
                CornerRadius = 0,
                HasShadow = false
            };
            var notizEditor = new Editor
            {
                IsTabStop = false,
                HeightRequest = 120,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(notizEditor, 1);
            notizEditor.SetBinding(Editor.TextProperty, "Notiz");
            notizEditor.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            notizFrame.Content = notizEditor;
            notizBackground.Children.Add(notizFrame);
            notizStack.Children.Add(notizBackground);
            mainGrid.Children.Add(notizStack);

            contentStack.Children.Add(mainGrid);

            // Allowances
            var zulagenStack = new StackLayout
            {
                Margin = new Thickness(20, 20, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            var zulagenGrid = new Grid();
            for (int i = 0; i < 4; i++)
            {
                zulagenGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Surcharges
            var zuschlagStack = new StackLayout();
            var zuschlagLabel = new Label { Text = "Zuschläge", TextColor = accentColor };
            zuschlagLabel.SetBinding(VisualElement.IsVisibleProperty, "ZulagenZuschlag", converter: invertedListCountConverter);
            zuschlagStack.Children.Add(zuschlagLabel);

            var zuschlagList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 40
            };
            zuschlagList.SetBinding(ListView.ItemsSourceProperty, "ZulagenZuschlag");
            zuschlagList.SetBinding(ListView.SelectedItemProperty, "SelectedZuschlag", BindingMode.TwoWay);
            zuschlagList.SetBinding(VisualElement.IsVisibleProperty, "ZulagenZuschlag", converter: invertedListCountConverter);
            var zuschlagBehavior = new EventToCommandBehavior();
            zuschlagBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            zuschlagBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ToggleSelectedZuschlag");
            zuschlagBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            zuschlagList.Behaviors.Add(zuschlagBehavior);
            zuschlagList.ItemTemplate = CreateStundenTemplate();
            zuschlagStack.Children.Add(zuschlagList);
            zulagenGrid.Children.Add(zuschlagStack);

            // Manual allowances
            var manuellList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 40,
                SeparatorVisibility = SeparatorVisibility.None
            };
            Grid.SetRow(manuellList, 1);
            manuellList.SetBinding(ListView.ItemsSourceProperty, "ZulagenManuell");
            manuellList.SetBinding(ListView.SelectedItemProperty, "SelectedManuell", BindingMode.TwoWay);
            var manuellBehavior = new EventToCommandBehavior();
            manuellBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            manuellBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ToggleSelectedManuell");
            manuellBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            manuellList.Behaviors.Add(manuellBehavior);
            manuellList.ItemTemplate = CreateKilometerTemplate();
            zulagenGrid.Children.Add(manuellList);

            // Per-diems
            var fixStack = new StackLayout();
            Grid.SetRow(fixStack, 2);
            var fixLabel = new Label { Text = "Diäten", TextColor = accentColor };
            fixLabel.SetBinding(VisualElement.IsVisibleProperty, "ZulagenFix", converter: invertedListCountConverter);
            fixStack.Children.Add(fixLabel);

            var fixList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 40
            };
            fixList.SetBinding(ListView.ItemsSourceProperty, "ZulagenFix");
            fixList.SetBinding(ListView.SelectedItemProperty, "SelectedFix", BindingMode.TwoWay);
            fixList.SetBinding(VisualElement.IsVisibleProperty, "ZulagenFix", converter: invertedListCountConverter);
            var fixBehavior = new EventToCommandBehavior();
            fixBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            fixBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ToggleSelectedFix");
            fixBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            fixList.Behaviors.Add(fixBehavior);
            fixList.ItemTemplate = CreateSelectableItemTemplate();
            fixStack.Children.Add(fixList);
            zulagenGrid.Children.Add(fixStack);

            // Night surcharges
            var fixNachtStack = new StackLayout();
            Grid.SetRow(fixNachtStack, 3);
            var fixNachtLabel = new Label { Text = "Nacht", TextColor = accentColor };
            fixNachtLabel.SetBinding(VisualElement.IsVisibleProperty, "ZulagenFixNacht", converter: invertedListCountConverter);
            fixNachtStack.Children.Add(fixNachtLabel);

            var fixNachtList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 40
            };
            fixNachtList.SetBinding(ListView.ItemsSourceProperty, "ZulagenFixNacht");
            fixNachtList.SetBinding(ListView.SelectedItemProperty, "SelectedFixNacht", BindingMode.TwoWay);
            fixNachtList.SetBinding(VisualElement.IsVisibleProperty, "ZulagenFixNacht", converter: invertedListCountConverter);
            var fixNachtBehavior = new EventToCommandBehavior();
            fixNachtBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            fixNachtBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ToggleSelectedFixNacht");
            fixNachtBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            fixNachtList.Behaviors.Add(fixNachtBehavior);
            fixNachtList.ItemTemplate = CreateSelectableItemTemplate();
            fixNachtStack.Children.Add(fixNachtList);
            zulagenGrid.Children.Add(fixNachtStack);

            zulagenStack.Children.Add(zulagenGrid);
            contentStack.Children.Add(zulagenStack);

            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);
            Content = rootGrid;
        }

        /// <summary>
        ///     Erstellt die Zeilenvorlage für Positionen mit einer Menge in Stunden.
        /// </summary>
        private DataTemplate CreateStundenTemplate()
        {
            // The string passed in becomes the fixed unit label shown after the quantity field.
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
            // The factory runs for each cell the list creates. With RecycleElement, cells are
            // reused and only their binding context changes, so everything depends on bindings
            // rather than on per-item code.
            return new DataTemplate(() =>
            {
                var auswahlBild = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // Resolved from the page resources registered in InitializeComponent; GetConverter
                // returns null if neither dictionary holds the key.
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
                // Uses the same DoubleToString converter as the hours entry.
                menge.SetBinding(Entry.TextProperty, new Binding("Menge", converter: GetConverter("DoubleToString")));
                // The quantity can be edited only while the row's item is selected.
                menge.SetBinding(VisualElement.IsEnabledProperty, "Selected");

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
            // Page resources are checked before application resources, so a page entry with the
            // same key wins. A value that is not an IValueConverter yields null through the as
            // cast instead of throwing.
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

        // Row of a selection list: selection image followed by the item's name.
        private DataTemplate CreateSelectableItemTemplate()
        {
            // Builds the same image and name row as CreateMengeTemplate, without a quantity or
            // unit. It is used for the per-diem and night lists.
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
                image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: GetConverter("SelectedToImage")));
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
    }
}
