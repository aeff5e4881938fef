namespace peltanix.Views.Handy {
	using System.Collections.Generic;
	using global::Xamarin.Forms;
	using global::peltanix.Controls;
	
	
	public partial class CreatePartieZeitPageHandy : BasePage {
		
		/// <summary>
		/// Resolves a StaticResource key the way XAML does: each parent's own Resources in the
		/// order given, then the application's; the first match wins, so a key defined on a parent
		/// shadows the application one.
		/// </summary>
		private static object FindStaticResource(object[] parentValues, string key) {
			if (parentValues != null) {
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				return applicationValue;
			// A key missing everywhere throws rather than returning null, so the converter casts
			// in the templates never receive null.
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
		
		private sealed partial class KilometerTemplate {
			internal object LoadDataTemplate() {
				var image = new Image();
				image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: (IValueConverter)FindStaticResource(parentValues, "SelectedToImage")));
				image.Margin = new Thickness(10, 0, 0, 0);
				image.VerticalOptions = LayoutOptions.Center;
				
				var label = new Label();
				label.SetBinding(Label.TextProperty, "Bezeichnung");
				label.VerticalTextAlignment = TextAlignment.Center;
				// NoWrap keeps each row to a single line; long labels are clipped rather than
				// growing the cell.
				label.LineBreakMode = LineBreakMode.NoWrap;
				
				var entry = new NumericEntry();
				// Menge shows as text through the DoubleToString converter; NumericEntry with the
				// numeric keyboard keeps input to a number.
				entry.SetBinding(Entry.TextProperty, new Binding("Menge", converter: (IValueConverter)FindStaticResource(parentValues, "DoubleToString")));
				entry.Keyboard = Keyboard.Numeric;
				// The kilometre field is editable only while the row's Selected is true, the same
				// flag that drives the tick image.
				entry.SetBinding(VisualElement.IsEnabledProperty, "Selected");
				entry.VerticalOptions = LayoutOptions.Center;
				// Fixed width keeps the km unit label aligned across rows instead of shifting with
				// the typed value.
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
		/// Row with tick image and label only; SecondSelectionTemplate builds the same layout for
		/// the other list.
		/// </summary>
		private sealed class SelectionTemplate {
			internal object[] parentValues;
			internal CreatePartieZeitPageHandy root;
			
			public SelectionTemplate() {
			}
			
			internal object LoadDataTemplate() {
				var image = new Image();
				image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: (IValueConverter)FindStaticResource(parentValues, "SelectedToImage")));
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
		
		private sealed class SecondSelectionTemplate {
			internal object[] parentValues;
			internal CreatePartieZeitPageHandy root;
			
			public SecondSelectionTemplate() {
			}
			
			internal object LoadDataTemplate() {
				var image = new Image();
				image.SetBinding(Image.SourceProperty, new Binding("Selected", converter: (IValueConverter)FindStaticResource(parentValues, "SelectedToImage")));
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
