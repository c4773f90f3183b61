/*
 * Builds the tile view for one item of the dashboard's value list in code. The whole tile is
 * enabled only while the page's root context reports IsCumulEnable as false. Tapping it passes the
 * item to OpenValuePicker. Inside, a flex row shows a gray icon, the white displayed value and an
 * empty spacer over a background colour bound to HexColor.
 */
using RenveTec.Models;
using RenveTec.Translate;
using RenveTec.ViewModels;
using RenveTec.ViewModels.Dashboard;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
	public partial class Dashboard : ContentPage
	{
		#region Private methods

		/// <summary>
		/// Apart from IsEnabled, every binding here resolves against the binding context the tile
		/// inherits, so one view tree serves any item.
		/// </summary>
		private View LoadKpiItemTemplate()
		{
			var tile = new ContentView();
			// A relative basis of 0.33 gives each tile a third of the container's main axis.
			FlexLayout.SetBasis(tile, new FlexBasis(0.33f, true));

			object converter;
			// Page resources are checked first; if the key is missing from both, the application
			// indexer throws.
			if (!Resources.TryGetValue("InverseBoolConverter", out converter))
				converter = Application.Current.Resources["InverseBoolConverter"];
			// The explicit source reads IsCumulEnable from RootContext rather than from the item.
			tile.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsCumulEnable",
				converter: (IValueConverter)converter,
				source: this.FindByName<object>("RootContext")));

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += OpenValuePicker;
			// The tapped handler reads the tile's value from this command parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			tile.GestureRecognizers.Add(tapGesture);

			var layout = new FlexLayout
			{
				Margin = new Thickness(0, 5, 0, 0),
				JustifyContent = FlexJustify.SpaceBetween,
				AlignContent = FlexAlignContent.Center
			};
			layout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("HexColor"));

			var iconLabel = new Label
			{
				FontFamily = "FontAwesomeSolid",
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20
			};
			// The bases 0.2, 0.6 and 0.2 add up to 1.0, so the three labels fill the row.
			FlexLayout.SetBasis(iconLabel, new FlexBasis(0.2f, true));
			iconLabel.SetBinding(Label.TextProperty, new Binding("Poste.Icon"));
			layout.Children.Add(iconLabel);

			var valueLabel = new Label
			{
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20
			};
			FlexLayout.SetBasis(valueLabel, new FlexBasis(0.6f, true));
			valueLabel.SetBinding(Label.TextProperty, new Binding("DisplayedValueString"));
			layout.Children.Add(valueLabel);

			var spacerLabel = new Label();
			// The spacer matches the icon's width, so the value label stays centred.
			FlexLayout.SetBasis(spacerLabel, new FlexBasis(0.2f, true));
			layout.Children.Add(spacerLabel);

			tile.Content = layout;
			return tile;
		}

		#endregion Private methods
	}
}
