/*
 * Builds a data template for a fixed-width, centred icon label whose glyph, colours and tap
 * command all come from bindings on the item's Value; the nested helper turns that template into a
 * single label through the popup it references.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Translate;
using Rg.Plugins.Popup.Pages;

namespace RenveTec.Views.Comments
{
	public partial class CommentFiltersPopup : PopupPage
	{
		private DataTemplate CreateFilterIconTemplate()
		{
			return new DataTemplate(() =>
			{
				var iconLabel = new Label
				{
					FontFamily = "FontAwesomeSolid",
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					WidthRequest = 35d,
					FontSize = 12d
				};
				// Every path starts at Value, so the binding context must expose Value with
				// ObjectItem, BackgroundColor and Command.
				iconLabel.SetBinding(Label.TextProperty, "Value.ObjectItem.Icon");
				iconLabel.SetBinding(Label.TextColorProperty, "Value.ObjectItem.HexColor");
				iconLabel.SetBinding(VisualElement.BackgroundColorProperty, "Value.BackgroundColor");

				var tapRecognizer = new TapGestureRecognizer();
				// Tapping the label runs whatever command Value.Command holds.
				tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "Value.Command");
				iconLabel.GestureRecognizers.Add(tapRecognizer);

				return iconLabel;
			});
		}

		private sealed class DomainItemTemplate
		{
			internal object[] parentValues;
			internal CommentFiltersPopup root;
			/// <summary>
			/// root must be set before this call; each call builds a new template and a new label.
			/// </summary>
			internal object LoadDataTemplate() => root.CreateFilterIconTemplate().CreateContent();
		}
	}
}
