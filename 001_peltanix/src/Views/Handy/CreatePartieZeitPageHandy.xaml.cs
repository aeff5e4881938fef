/*
 * Builds a phone page in code for editing a list of time entries, where every control binds by
 * path to the page's binding context (Zeiten, SelectedZeiteintrag and its commands). The
 * constructor runs InitializeComponent, which registers four converters in Resources, creates the
 * toolbar, the entry list, a detail grid for the selected entry and four allowance lists, and
 * stores the detail grid in mainGrid. The constructor then adds the activity picker into that
 * grid. Row templates are built lazily by the ListViews and fetch converters through
 * FindConverter, so they depend on Resources being set first.
 */
using System;
using peltanix.Controls;
using peltanix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPageHandy : BasePage {
        /// <summary>
        /// Shared accent colours for headings, buttons and the picker arrows; AccentBackgroundColor
        /// is the fill behind the "Ändern" button text.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgb(62, 120, 179);
        private static readonly Color AccentBackgroundColor = Color.FromRgb(207, 223, 239);

        /// <summary>
        /// Created by the constructor rather than InitializeComponent, and public so other code can
        /// reach the activity picker directly.
        /// </summary>
        public Picker taetigkeitPicker;
        /// <summary>
        /// Points at the detail grid built in InitializeComponent, not at a separate grid; columns
        /// are Star/Auto/Star, so column 1 is the centred content column.
        /// </summary>
        private Grid mainGrid;
        /// <summary>
        /// Holds the root stack (header plus scroll view) that InitializeComponent also assigns to
        /// Content.
        /// </summary>
        private StackLayout MainStackLayout;

        public CreatePartieZeitPageHandy() {
            InitializeComponent();

            // Tätigkeit-Picker
            taetigkeitPicker = new Picker {
                Title = "Tätigkeit",
                WidthRequest = 300
            };
            // The path starts at the page's binding context, so the selected index tracks
            // whichever entry is currently SelectedZeiteintrag and is re-read when that entry
            // changes.
            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedZeiteintrag.SelectedTaetigkeitIndex");

            // Column 1, row 1 of mainGrid; this must come after InitializeComponent, since
            // mainGrid is only assigned once InitializeComponent has built the page.
            mainGrid.Children.Add(taetigkeitPicker, 1, 1);
        }

        /// <summary>
        /// Detail grid rows used: 0 name, 1 activity picker (added by the constructor), 3 date, 4
        /// full-day toggle, 5 times, 6 business case, 7 note. fromToGrid and hoursLayout bind the
        /// same KeineVonBisZeitNurStunden flag, one through InvertedBool and one directly.
        /// Resources must be assigned before any list builds a row, because the row templates
        /// resolve converters by key.
        /// </summary>
        private void InitializeComponent() {
            var invertedBool = new InvertedBool();
            var selectedToImage = new SelectedToImage();
            var invertedListCount = new InvertedListCountConverter();
            var doubleToString = new DoubleToString();

            Resources = new ResourceDictionary {
                { "InvertedBool", invertedBool },
                { "SelectedToImage", selectedToImage },
                { "InvertedListCountConverter", invertedListCount },
                { "DoubleToString", doubleToString }
            };

            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 10, 0, 0) : default(Thickness);

            var saveItem = new ToolbarItem { Name = "Speichern", IconImageSource = "Save.png" };
            saveItem.SetBinding(MenuItem.CommandProperty, new Binding("Save"));
            ToolbarItems.Add(saveItem);

            var transferItem = new ToolbarItem { Name = "Eingaben übertragen", Order = ToolbarItemOrder.Secondary };
            transferItem.SetBinding(MenuItem.CommandProperty, new Binding("EingabenUebertragen"));
            ToolbarItems.Add(transferItem);

            // Header with employee selection and the list of time entries
            var headerLayout = new StackLayout();
            headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F7F7F7"), Color.Black);

            var employeeGrid = new Grid { Margin = new Thickness(15, 0, 0, 0) };
            employeeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            employeeGrid.Children.Add(new Label {
                Text = "Mitarbeiter",
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor,
                VerticalTextAlignment = TextAlignment.Center
            });
            var changeEmployeeButton = new Button {
                Text = "Ändern",
                TextColor = AccentColor,
                BackgroundColor = AccentBackgroundColor
            };
            Grid.SetColumn(changeEmployeeButton, 1);
            changeEmployeeButton.SetBinding(Button.CommandProperty, new Binding("SelectMitarbeiter"));
            employeeGrid.Children.Add(changeEmployeeButton);
            headerLayout.Children.Add(employeeGrid);

            var entriesList = new ListView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 50,
                Margin = new Thickness(15, 0, 0, 0),
                ItemTemplate = new DataTemplate(CreateZeitCell)
            };
            entriesList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Zeiten"));
            entriesList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedZeiteintrag", BindingMode.TwoWay));
            headerLayout.Children.Add(entriesList);

            var mainStack = new StackLayout();
            mainStack.Children.Add(headerLayout);

            // Details of the selected time entry
            var scrollContent = new StackLayout { Padding = new Thickness(5, 0, 0, 0) };

            var detailGrid = new Grid { RowSpacing = 15 };
            for (int i = 0; i < 9; i++) {
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var employeeNameLabel = new Label {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentColor,
                Margin = new Thickness(0, 20, 0, 0)
            };
            Grid.SetColumn(employeeNameLabel, 1);
            employeeNameLabel.SetBinding(Label.TextProperty, new Binding("SelectedZeiteintrag.MitarbeiterName"));
            detailGrid.Children.Add(employeeNameLabel);

            var datePicker = new DatePicker { Format = "D" };
            Grid.SetColumn(datePicker, 1);
            Grid.SetRow(datePicker, 3);
            datePicker.SetBinding(DatePicker.DateProperty, new Binding("SelectedZeiteintrag.StartDate"));
            detailGrid.Children.Add(datePicker);

            var fullDayLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(fullDayLayout, 1);
            Grid.SetRow(fullDayLayout, 4);
            var fullDayImage = new Image {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            fullDayImage.SetBinding(Image.SourceProperty, new Binding("SelectedZeiteintrag.GanzerTag", converter: selectedToImage));
            var fullDayTap = new TapGestureRecognizer();
            fullDayTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedZeiteintrag.ToggleGanzerTag"));
            fullDayImage.GestureRecognizers.Add(fullDayTap);
            fullDayLayout.Children.Add(fullDayImage);
            var fullDayButton = new Button { Text = "Ganzer Tag", BackgroundColor = Color.Transparent };
            fullDayButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.ToggleGanzerTag"));
            fullDayLayout.Children.Add(fullDayButton);
            detailGrid.Children.Add(fullDayLayout);

            var timeGrid = new Grid();
            Grid.SetColumn(timeGrid, 1);
            Grid.SetRow(timeGrid, 5);
            timeGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.GanzerTag", converter: invertedBool));

            var fromToGrid = new Grid();
            fromToGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.KeineVonBisZeitNurStunden", converter: invertedBool));

            var startLayout = new StackLayout();
            startLayout.Children.Add(new Label { Text = "Anfang", TextColor = AccentColor });
            var startPicker = new TimePicker {
                Format = "t",
                WidthRequest = 145,
                HorizontalOptions = LayoutOptions.Start
            };
            startPicker.SetBinding(TimePicker.TimeProperty, new Binding("SelectedZeiteintrag.StartTime"));
            startLayout.Children.Add(startPicker);
            var startButtons = new Grid();
            var decStartButton = new Button { Text = "◀", TextColor = AccentColor, BackgroundColor = Color.White };
            decStartButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.DecVon"));
            startButtons.Children.Add(decStartButton);
            var incStartButton = new Button {
                Text = "▶",
                TextColor = AccentColor,
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 2)
            };
            Grid.SetColumn(incStartButton, 1);
            incStartButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.IncVon"));
            startButtons.Children.Add(incStartButton);
            startLayout.Children.Add(startButtons);
            fromToGrid.Children.Add(startLayout);

            var endLayout = new StackLayout();
            Grid.SetColumn(endLayout, 1);
            endLayout.Children.Add(new Label {
                Text = "Ende",
                TextColor = AccentColor,
                Margin = new Thickness(3, 0, 0, 0)
            });
            var endPicker = new TimePicker {
                Format = "HH:mm",
                WidthRequest = 145,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(endPicker, 1);
            endPicker.SetBinding(TimePicker.TimeProperty, new Binding("SelectedZeiteintrag.EndTime"));
            endLayout.Children.Add(endPicker);
            var endButtons = new Grid();
            var decEndButton = new Button {
                Text = "◀",
                TextColor = AccentColor,
                BackgroundColor = Color.White,
                Margin = new Thickness(2, 0, 0, 0)
            };
            decEndButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.DecBis"));
            endButtons.Children.Add(decEndButton);
            var incEndButton = new Button { Text = "▶", TextColor = AccentColor, BackgroundColor = Color.White };
            Grid.SetColumn(incEndButton, 1);
            incEndButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.IncBis"));
            endButtons.Children.Add(incEndButton);
            endLayout.Children.Add(endButtons);
            fromToGrid.Children.Add(endLayout);

            timeGrid.Children.Add(fromToGrid);

            var hoursLayout = new StackLayout();
            hoursLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.KeineVonBisZeitNurStunden"));
            hoursLayout.Children.Add(new Label { Text = "Stunden:" });
            var hoursEntry = new NumericEntry {
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60
            };
            Grid.SetRow(hoursEntry, 1);
            hoursEntry.SetBinding(Entry.TextProperty, new Binding("SelectedZeiteintrag.Stunden", converter: doubleToString));
            hoursEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("Selected"));
            hoursLayout.Children.Add(hoursEntry);
            timeGrid.Children.Add(hoursLayout);

            detailGrid.Children.Add(timeGrid);

            var caseGrid = new Grid();
            Grid.SetColumn(caseGrid, 1);
            Grid.SetRow(caseGrid, 6);
            caseGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedZeiteintrag.GeschaeftsfallIdVisible"));
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var caseEntry = new Entry { Placeholder = "Geschäftsfall", Keyboard = Keyboard.Numeric };
            caseEntry.SetBinding(Entry.TextProperty, new Binding("SelectedZeiteintrag.GeschaeftsfallId"));
            caseGrid.Children.Add(caseEntry);
            var searchCaseButton = new Button { Text = "Suchen", BackgroundColor = Color.White };
            Grid.SetColumn(searchCaseButton, 1);
            searchCaseButton.SetBinding(Button.CommandProperty, new Binding("SelectedZeiteintrag.SelectGeschaeftsfall"));
            caseGrid.Children.Add(searchCaseButton);
            var caseSubjectLabel = new Label { TextColor = Color.Gray, LineBreakMode = LineBreakMode.NoWrap };
            Grid.SetRow(caseSubjectLabel, 1);
            Grid.SetColumnSpan(caseSubjectLabel, 2);
            caseSubjectLabel.SetBinding(Label.TextProperty, new Binding("SelectedZeiteintrag.GeschaeftsfallBetreff"));
            caseGrid.Children.Add(caseSubjectLabel);
            detailGrid.Children.Add(caseGrid);

            var noteEntry = new Entry { Placeholder = "Notiz" };
            Grid.SetColumn(noteEntry, 1);
            Grid.SetRow(noteEntry, 7);
            noteEntry.SetBinding(Entry.TextProperty, new Binding("SelectedZeiteintrag.Notiz"));
            detailGrid.Children.Add(noteEntry);

            scrollContent.Children.Add(detailGrid);

            // Allowances
            var allowanceLayout = new StackLayout {
                Margin = new Thickness(0, 25, 0, 0),
                VerticalOptions = LayoutOptions.Fill
            };
            var allowanceGrid = new Grid();
            for (int i = 0; i < 4; i++) {
                allowanceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var surchargeLayout = new StackLayout();
            surchargeLayout.Children.Add(CreateAllowanceLabel("Zuschläge", "SelectedZeiteintrag.ZulagenZuschlag", invertedListCount));
            surchargeLayout.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenZuschlag", "SelectedZeiteintrag.SelectedZuschlag",
                "SelectedZeiteintrag.ToggleSelectedZuschlag", invertedListCount, CreateZuschlagCell));
            allowanceGrid.Children.Add(surchargeLayout);

            var manualList = new ListView(ListViewCachingStrategy.RecycleElement) {
                RowHeight = 40,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(CreateManuellCell)
            };
            Grid.SetRow(manualList, 1);
            manualList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("SelectedZeiteintrag.ZulagenManuell"));
            manualList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedZeiteintrag.SelectedManuell", BindingMode.TwoWay));
            manualList.Behaviors.Add(CreateItemTappedBehavior("SelectedZeiteintrag.ToggleSelectedManuell"));
            allowanceGrid.Children.Add(manualList);

            var perDiemLayout = new StackLayout();
            Grid.SetRow(perDiemLayout, 2);
            perDiemLayout.Children.Add(CreateAllowanceLabel("Diäten", "SelectedZeiteintrag.ZulagenFix", invertedListCount));
            perDiemLayout.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenFix", "SelectedZeiteintrag.SelectedFix",
                "SelectedZeiteintrag.ToggleSelectedFix", invertedListCount, CreateFixCell));
            allowanceGrid.Children.Add(perDiemLayout);

            var nightLayout = new StackLayout();
            Grid.SetRow(nightLayout, 3);
            nightLayout.Children.Add(CreateAllowanceLabel("Nacht", "SelectedZeiteintrag.ZulagenFixNacht", invertedListCount));
            nightLayout.Children.Add(CreateAllowanceList("SelectedZeiteintrag.ZulagenFixNacht", "SelectedZeiteintrag.SelectedFixNacht",
                "SelectedZeiteintrag.ToggleSelectedFixNacht", invertedListCount, CreateFixNachtCell));
            allowanceGrid.Children.Add(nightLayout);

            allowanceLayout.Children.Add(allowanceGrid);
            scrollContent.Children.Add(allowanceLayout);

            var scrollView = new ScrollView { WidthRequest = 500, Content = scrollContent };
            mainStack.Children.Add(scrollView);

            MainStackLayout = mainStack;
            mainGrid = detailGrid;
            Content = mainStack;
        }

        /// <summary>
        /// Binds visibility to the same list path through the same converter instance as
        /// CreateAllowanceList, so a heading shows or hides together with its list.
        /// </summary>
        private static Label CreateAllowanceLabel(string text, string listPath, IValueConverter invertedListCount) {
            var label = new Label { Text = text, TextColor = AccentColor };
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(listPath, converter: invertedListCount));
            return label;
        }

        /// <summary>
        /// Shared builder for the surcharge, per-diem and night lists; loadTemplate is called per
        /// row by the DataTemplate, and the selected item binds two-way so taps and the view model
        /// stay in step.
        /// </summary>
        private static ListView CreateAllowanceList(string listPath, string selectedPath, string togglePath,
            IValueConverter invertedListCount, Func<object> loadTemplate) {
            var list = new ListView(ListViewCachingStrategy.RecycleElement) {
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 40,
                ItemTemplate = new DataTemplate(loadTemplate)
            };
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding(listPath));
            list.SetBinding(ListView.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
            list.SetBinding(VisualElement.IsVisibleProperty, new Binding(listPath, converter: invertedListCount));
            // A tap fires the toggle command in addition to the two-way selection binding.
            list.Behaviors.Add(CreateItemTappedBehavior(togglePath));
            return list;
        }

        /// <summary>
        /// Maps the ListView ItemTapped event to the bound command; path "." binds the parameter to
        /// the whole binding source rather than one of its properties.
        /// </summary>
        private static EventToCommandBehavior CreateItemTappedBehavior(string commandPath) {
            var behavior = new EventToCommandBehavior();
            behavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(commandPath));
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
            return behavior;
        }

        // Item templates of the employee list and the four allowance lists, in the order the page
        // uses them.
        private object CreateZeitCell() {
            // A new DataTemplate is built on every call and immediately turned into one fresh
            // ViewCell.
            return CreateMitarbeiterTemplate().CreateContent();
        }

        private object CreateZuschlagCell() {
            return CreatePositionTemplate().CreateContent();
        }

        /// <summary>
        /// root hands the nested builders access to the page's FindConverter; each call yields a
        /// new cell.
        /// </summary>
        private object CreateManuellCell() {
            return new KilometerTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
        }

        private object CreateFixCell() {
            return new SelectionTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
        }

        private object CreateFixNachtCell() {
            return new SecondSelectionTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
        }

        DataTemplate CreateMitarbeiterTemplate() {
            return new DataTemplate(() => {
                var nameLabel = new Label {
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Bound against the row item, so each row shows its entry's MitarbeiterName.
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
                // Looked up per row; with the page Resources set in InitializeComponent the page's
                // own SelectedToImage instance is returned.
                selectedImage.SetBinding(Image.SourceProperty, new Binding("Selected", converter: FindConverter("SelectedToImage")));
                rowLayout.Children.Add(selectedImage);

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
                mengeEntry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: FindConverter("DoubleToString")));
                // The quantity field is editable only while the row's Selected value is true.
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
        /// Looks in the page's Resources first, then the application's; if neither holds the key,
        /// or the value is not an IValueConverter, the result is null and the binding runs
        /// unconverted.
        /// </summary>
        IValueConverter FindConverter(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }

        private sealed partial class KilometerTemplate {
            internal object[] parentValues;
            internal CreatePartieZeitPageHandy root;

            /// <summary>
            /// Same row layout as CreatePositionTemplate (check image, label, quantity entry) but
            /// with the unit "km".
            /// </summary>
            internal object LoadDataTemplate() {
                var image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: root.FindConverter("SelectedToImage")));
                image.Margin = new Thickness(10, 0, 0, 0);
                image.VerticalOptions = LayoutOptions.Center;

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Bezeichnung");
                label.VerticalTextAlignment = TextAlignment.Center;
                label.LineBreakMode = LineBreakMode.NoWrap;

                var entry = new NumericEntry();
                entry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: root.FindConverter("DoubleToString")));
                entry.Keyboard = Keyboard.Numeric;
                entry.SetBinding(VisualElement.IsEnabledProperty, "Selected");
                entry.VerticalOptions = LayoutOptions.Center;
                entry.WidthRequest = 60D;

                var unitLabel = new Label {
                    Text = "km",
                    VerticalTextAlignment = TextAlignment.Center
                };

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                layout.Children.Add(image);
                layout.Children.Add(label);
                layout.Children.Add(entry);
                layout.Children.Add(unitLabel);

                return new ViewCell { View = layout };
            }
        }

        /// <summary>
        /// Row with only the selection image and the label; no quantity entry, so tapping toggles
        /// selection and nothing else is edited.
        /// </summary>
        private sealed class SelectionTemplate {
            internal object[] parentValues;
            internal CreatePartieZeitPageHandy root;

            public SelectionTemplate() {
            }

            internal object LoadDataTemplate() {
                var image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: root.FindConverter("SelectedToImage")));
                image.Margin = new Thickness(10, 0, 0, 0);
                image.VerticalOptions = LayoutOptions.Center;

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Bezeichnung");
                label.VerticalTextAlignment = TextAlignment.Center;
                label.LineBreakMode = LineBreakMode.NoWrap;

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                layout.Children.Add(image);
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            }
        }

        /// <summary>
        /// Same layout as SelectionTemplate, kept as its own class for the night allowance list.
        /// </summary>
        private sealed class SecondSelectionTemplate {
            internal object[] parentValues;
            internal CreatePartieZeitPageHandy root;

            public SecondSelectionTemplate() {
            }

            internal object LoadDataTemplate() {
                var image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: root.FindConverter("SelectedToImage")));
                image.Margin = new Thickness(10, 0, 0, 0);
                image.VerticalOptions = LayoutOptions.Center;

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Bezeichnung");
                label.VerticalTextAlignment = TextAlignment.Center;
                label.LineBreakMode = LineBreakMode.NoWrap;

                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
                layout.Children.Add(image);
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            }
        }
    }
}
