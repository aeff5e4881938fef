using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using peltanix.Controls;
using peltanix.Converters;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPage : BasePage
    {
        /// <summary>
        /// Shared blue for headings, labels and the arrow buttons; it is static so the static
        /// helper methods below can use it too.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgb(62, 120, 179);

        /// <summary>
        /// Built in the constructor rather than in InitializeComponent; its selected index follows
        /// the path through SelectedZeiteintrag, so choosing another row in the left list switches
        /// the picker to that entry's value.
        /// </summary>
        public Picker taetigkeitPicker;
        /// <summary>
        /// Assigned only inside InitializeComponent; the constructor adds the picker to it
        /// afterwards and needs it to be non-null.
        /// </summary>
        private Grid mainGrid;

        public CreatePartieZeitPage()
        {
            // Registers the converters, builds the toolbar and the three-column layout, and sets
            // Content; every binding here resolves against the page's binding context.
            InitializeComponent();

            // Tätigkeit-Picker
            taetigkeitPicker = new Picker
            {
                Title = "Tätigkeit",
                WidthRequest = 300
            };
            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedZeiteintrag.SelectedTaetigkeitIndex");

            // Column 1, row 1 of mainGrid; this must come after InitializeComponent, since
            // mainGrid is only assigned once InitializeComponent has built the page.
            mainGrid.Children.Add(taetigkeitPicker, 1, 1);
        }

        /// <summary>
        /// The four converters must be in Resources before any item template runs, because the
        /// templates fetch them by key through GetConverter each time a cell is created.
        /// </summary>
        private void InitializeComponent()
        {
            var invertedBool = new InvertedBool();
            var selectedToImage = new SelectedToImage();
            var invertedListCount = new InvertedListCountConverter();
            var doubleToString = new DoubleToString();

            Resources = new ResourceDictionary();
            Resources.Add("InvertedBool", invertedBool);
            Resources.Add("SelectedToImage", selectedToImage);
            Resources.Add("InvertedListCountConverter", invertedListCount);
            Resources.Add("DoubleToString", doubleToString);

            if (Device.RuntimePlatform == Device.iOS)
                Padding = new Thickness(0, 10, 0, 0);

            var saveItem = new ToolbarItem { Text = "Speichern", IconImageSource = "Save.png" };
            saveItem.SetBinding(MenuItem.CommandProperty, "Save");
            ToolbarItems.Add(saveItem);

            var transferItem = new ToolbarItem { Text = "Eingaben übertragen", Order = ToolbarItemOrder.Secondary };
            transferItem.SetBinding(MenuItem.CommandProperty, "EingabenUebertragen");
            ToolbarItems.Add(transferItem);

            var pageGrid = new Grid();
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            // Left column: employee and time entry list
            var leftPanel = new StackLayout();
            leftPanel.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F7F7F7"), Color.Black);

            var employeeGrid = new Grid { Margin = new Thickness(15, 0, 0, 0) };
            employeeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            employeeGrid.Children.Add(new Label
            {
                Text = "Mitarbeiter",
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor,
                VerticalTextAlignment = TextAlignment.Center
            });

            var changeEmployeeButton = new Button
            {
                Text = "Ändern",
                BackgroundColor = Color.FromRgb(207, 223, 239)
            };
            changeEmployeeButton.SetBinding(Button.CommandProperty, "SelectMitarbeiter");
            Grid.SetColumn(changeEmployeeButton, 1);
            employeeGrid.Children.Add(changeEmployeeButton);
            leftPanel.Children.Add(employeeGrid);

            var zeitenList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 50,
                Margin = new Thickness(15, 0, 0, 0),
                ItemTemplate = new DataTemplate(CreateZeitenItem)
            };
            zeitenList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Zeiten");
            zeitenList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedZeiteintrag", BindingMode.TwoWay));
            leftPanel.Children.Add(zeitenList);
            pageGrid.Children.Add(leftPanel);

            // Middle column: details of the selected entry
            mainGrid = new Grid { RowSpacing = 15 };
            Grid.SetColumn(mainGrid, 1);
            for (int i = 0; i < 9; i++)
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var employeeNameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor,
                Margin = new Thickness(0, 20, 0, 0)
            };
            employeeNameLabel.SetBinding(Label.TextProperty, "SelectedZeiteintrag.MitarbeiterName");
            Grid.SetColumn(employeeNameLabel, 1);
            mainGrid.Children.Add(employeeNameLabel);

            var datePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Format = "D"
            };
            datePicker.SetBinding(DatePicker.DateProperty, "SelectedZeiteintrag.StartDate");
            Grid.SetColumn(datePicker, 1);
            Grid.SetRow(datePicker, 3);
            mainGrid.Children.Add(datePicker);

            var wholeDayPanel = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(wholeDayPanel, 1);
            Grid.SetRow(wholeDayPanel, 4);

            var wholeDayImage = new Image
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            wholeDayImage.SetBinding(Image.SourceProperty, new Binding("SelectedZeiteintrag.GanzerTag", converter: selectedToImage));
            var wholeDayTap = new TapGestureRecognizer();
            wholeDayTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectedZeiteintrag.ToggleGanzerTag");
            wholeDayImage.GestureRecognizers.Add(wholeDayTap);
            wholeDayPanel.Children.Add(wholeDayImage);

            var wholeDayButton = new Button { Text = "Ganzer Tag", BackgroundColor = Color.Transparent };
            wholeDayButton.SetBinding(Button.CommandProperty, "SelectedZeiteintrag.ToggleGanzerTag");
            wholeDayPanel.Children.Add(wholeDayButton);
            mainGrid.Children.Add(wholeDayPanel);

            var timeGrid = new Grid();
            Grid.SetColumn(timeGrid, 1);
            Grid.SetRow(timeGrid, 5);
            timeGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.GanzerTag", converter: invertedBool));

            var fromToGrid = new Grid();
            fromToGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.KeineVonBisZeitNurStunden", converter: invertedBool));

            var startPanel = new StackLayout();
            startPanel.Children.Add(new Label { Text = "Anfang", TextColor = AccentColor });
            var startPicker = new TimePicker
            {
                Format = "t",
                MinimumWidthRequest = 145,
                HorizontalOptions = LayoutOptions.Fill
            };
            startPicker.SetBinding(TimePicker.TimeProperty, "SelectedZeiteintrag.StartTime");
            startPanel.Children.Add(startPicker);

            var startButtons = new Grid();
            startButtons.Children.Add(CreateArrowButton("◀", "SelectedZeiteintrag.DecVon"));
            var incStartButton = CreateArrowButton("▶", "SelectedZeiteintrag.IncVon");
            incStartButton.Margin = new Thickness(0, 0, 0, 2);
            Grid.SetColumn(incStartButton, 1);
            startButtons.Children.Add(incStartButton);
            startPanel.Children.Add(startButtons);
            fromToGrid.Children.Add(startPanel);

            var endPanel = new StackLayout();
            Grid.SetColumn(endPanel, 1);
            endPanel.Children.Add(new Label { Text = "Ende", TextColor = AccentColor, Margin = new Thickness(3, 0, 0, 0) });
            var endPicker = new TimePicker
            {
                Format = "HH:mm",
                MinimumWidthRequest = 145,
                HorizontalOptions = LayoutOptions.Fill
            };
            endPicker.SetBinding(TimePicker.TimeProperty, "SelectedZeiteintrag.EndTime");
            Grid.SetColumn(endPicker, 1);
            endPanel.Children.Add(endPicker);

            var endButtons = new Grid();
            var decEndButton = CreateArrowButton("◀", "SelectedZeiteintrag.DecBis");
            decEndButton.Margin = new Thickness(2, 0, 0, 0);
            endButtons.Children.Add(decEndButton);
            var incEndButton = CreateArrowButton("▶", "SelectedZeiteintrag.IncBis");
            Grid.SetColumn(incEndButton, 1);
            endButtons.Children.Add(incEndButton);
            endPanel.Children.Add(endButtons);
            fromToGrid.Children.Add(endPanel);
            timeGrid.Children.Add(fromToGrid);

            var hoursPanel = new StackLayout();
            hoursPanel.SetBinding(VisualElement.IsVisibleProperty, "SelectedZeiteintrag.KeineVonBisZeitNurStunden");
            hoursPanel.Children.Add(new Label { Text = "Stunden:" });
            var hoursEntry = new NumericEntry
            {
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60
            };
            Grid.SetRow(hoursEntry, 1);
            hoursEntry.SetBinding(Entry.TextProperty, new Binding("SelectedZeiteintrag.Stunden", converter: doubleToString));
            hoursEntry.SetBinding(VisualElement.IsEnabledProperty, "Selected");
            hoursPanel.Children.Add(hoursEntry);
            timeGrid.Children.Add(hoursPanel);
            mainGrid.Children.Add(timeGrid);

            var caseGrid = new Grid();
            Grid.SetColumn(caseGrid, 1);
            Grid.SetRow(caseGrid, 6);
            caseGrid.SetBinding(VisualElement.IsVisibleProperty, "SelectedZeiteintrag.GeschaeftsfallIdVisible");
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var caseEntry = new Entry { Placeholder = "Geschäftsfall", Keyboard = Keyboard.Numeric };
            caseEntry.SetBinding(Entry.TextProperty, "SelectedZeiteintrag.GeschaeftsfallId");
            caseGrid.Children.Add(caseEntry);

            var searchButton = new Button { Text = "Suchen", BackgroundColor = Color.White };
            searchButton.SetBinding(Button.CommandProperty, "SelectedZeiteintrag.SelectGeschaeftsfall");
            Grid.SetColumn(searchButton, 1);
            caseGrid.Children.Add(searchButton);

            var caseSubjectLabel = new Label { TextColor = Color.Gray, LineBreakMode = LineBreakMode.NoWrap };
            caseSubjectLabel.SetBinding(Label.TextProperty, "SelectedZeiteintrag.GeschaeftsfallBetreff");
            Grid.SetRow(caseSubjectLabel, 1);
            Grid.SetColumnSpan(caseSubjectLabel, 2);
            caseGrid.Children.Add(caseSubjectLabel);
            mainGrid.Children.Add(caseGrid);

            var noteEntry = new Entry { Placeholder = "Notiz" };
            noteEntry.SetBinding(Entry.TextProperty, "SelectedZeiteintrag.Notiz");
            Grid.SetColumn(noteEntry, 1);
            Grid.SetRow(noteEntry, 7);
            mainGrid.Children.Add(noteEntry);
            pageGrid.Children.Add(mainGrid);

            // Right column: allowances
            var allowancePanel = new StackLayout
            {
                Margin = new Thickness(0, 25, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(allowancePanel, 2);

            var allowanceGrid = new Grid();
            for (int i = 0; i < 4; i++)
                allowanceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var surchargePanel = new StackLayout();
            surchargePanel.Children.Add(CreateAllowanceLabel("Zuschläge", "SelectedZeiteintrag.ZulagenZuschlag", invertedListCount));
            surchargePanel.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenZuschlag", "SelectedZeiteintrag.SelectedZuschlag",
                "SelectedZeiteintrag.ToggleSelectedZuschlag", 50, invertedListCount, CreateZuschlagItem));
            allowanceGrid.Children.Add(surchargePanel);

            var manualList = CreateAllowanceList("SelectedZeiteintrag.ZulagenManuell", "SelectedZeiteintrag.SelectedManuell",
                "SelectedZeiteintrag.ToggleSelectedManuell", 50, null, CreateManuellItem);
            Grid.SetRow(manualList, 1);
            allowanceGrid.Children.Add(manualList);

            var fixPanel = new StackLayout();
            Grid.SetRow(fixPanel, 2);
            fixPanel.Children.Add(CreateAllowanceLabel("Diäten", "SelectedZeiteintrag.ZulagenFix", invertedListCount));
            fixPanel.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenFix", "SelectedZeiteintrag.SelectedFix",
                "SelectedZeiteintrag.ToggleSelectedFix", 40, invertedListCount, CreateFixItem));
            allowanceGrid.Children.Add(fixPanel);

            var nightPanel = new StackLayout();
            Grid.SetRow(nightPanel, 3);
            nightPanel.Children.Add(CreateAllowanceLabel("Nacht", "SelectedZeiteintrag.ZulagenFixNacht", invertedListCount));
            nightPanel.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenFixNacht", "SelectedZeiteintrag.SelectedFixNacht",
                "SelectedZeiteintrag.ToggleSelectedFixNacht", 50, invertedListCount, CreateFixNachtItem));
            allowanceGrid.Children.Add(nightPanel);

            allowancePanel.Children.Add(allowanceGrid);
            pageGrid.Children.Add(allowancePanel);

            Content = pageGrid;
        }

        /// <summary>
        /// Step buttons for start and end time; commandPath is resolved against the page's binding
        /// context, for example "SelectedZeiteintrag.IncVon".
        /// </summary>
        private static Button CreateArrowButton(string text, string commandPath)
        {
            var button = new Button { Text = text, TextColor = AccentColor, BackgroundColor = Color.White };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        /// <summary>
        /// The heading binds to the same list path and converter as its list, so the heading and
        /// its list show and hide together.
        /// </summary>
        private static Label CreateAllowanceLabel(string text, string listPath, IValueConverter visibilityConverter)
        {
            var label = new Label { Text = text, TextColor = AccentColor };
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(listPath, converter: visibilityConverter));
            return label;
        }

        /// <summary>
        /// Shared setup for the allowance lists: items, two-way selection, optional visibility, and
        /// a tap that runs the list's toggle command.
        /// </summary>
        private static ListView CreateAllowanceList(string itemsPath, string selectedPath, string togglePath, int rowHeight,
            IValueConverter visibilityConverter, Func<object> loadTemplate)
        {
            // With RecycleElement, cells are reused while scrolling, so every value a row shows
            // has to come from a binding on its item.
            var list = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = rowHeight,
                ItemTemplate = new DataTemplate(loadTemplate)
            };
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, itemsPath);
            list.SetBinding(ListView.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
            // A null converter leaves the list visible regardless of its content; the manual list
            // is built this way and has no heading.
            if (visibilityConverter != null)
                list.SetBinding(VisualElement.IsVisibleProperty, new Binding(itemsPath, converter: visibilityConverter));

            // The toggle command is tied to ItemTapped rather than to the selection, so tapping a
            // row that is already selected still runs it.
            var tapBehavior = new EventToCommandBehavior();
            tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, togglePath);
            tapBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            list.Behaviors.Add(tapBehavior);
            return list;
        }

        // Item templates of the employee list and the four allowance lists, in the order the page
        // uses them.
        private object CreateZeitenItem()
        {
            var nameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
            nameLabel.SetBinding(Label.TextProperty, "MitarbeiterName");
            return new ViewCell { View = nameLabel };
        }

        private object CreateZuschlagItem()
        {
            // Each call builds a new template and runs its factory once, returning the ViewCell
            // that the list's DataTemplate needs.
            return CreateQuantityItemTemplate("h").CreateContent();
        }

        private object CreateManuellItem()
        {
            return CreateQuantityItemTemplate("km").CreateContent();
        }

        private object CreateFixItem()
        {
            // Fix and night lists use the same selection-only row; only their list paths and row
            // heights differ.
            return CreateSelectionItemTemplate().CreateContent();
        }

        private object CreateFixNachtItem()
        {
            return CreateSelectionItemTemplate().CreateContent();
        }

        /// <summary>
        /// Row of marker, description, amount and a fixed unit label; "h" for the surcharges, "km"
        /// for the manual allowances.
        /// </summary>
        private DataTemplate CreateQuantityItemTemplate(string unit)
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var selectedImage = new Image
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                // If neither the page nor the application resources hold the key, the converter is
                // null and the raw Selected value reaches Image.Source.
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
                amountEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: GetConverter("DoubleToString")));
                // The amount can only be edited while the row is marked as selected.
                amountEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Selected"));
                layout.Children.Add(amountEntry);

                // Fixed text from the template argument, not bound to the item.
                var unitLabel = new Label
                {
                    Text = unit,
                    VerticalTextAlignment = TextAlignment.Center
                };
                layout.Children.Add(unitLabel);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Same row as the quantity template without the amount entry and unit, for lists that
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
        /// Looks in the page's resources first, then in the application's; "as" returns null when
        /// the stored object under the key is not a converter.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as IValueConverter;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;

            // Null here means the binding that asked for it runs without a converter.
            return null;
        }
    }
}
