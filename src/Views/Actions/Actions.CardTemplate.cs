/*
 * Builds the visual tree of one card on the actions page in code, and supplies the small fluent
 * helpers that make this possible inside nested object initializers. Each helper applies one
 * binding, value or tap handler to an element and returns that same element, so calls can chain
 * where statements are not allowed. No binding names an explicit source, so each one resolves
 * against the card's binding context. Most paths start with "Value.", and the tap recognizers pass
 * Value itself as their command parameter to OpenActionChat or OpenActionEdit. Only the frame
 * binds to the whole context, through AlternativeRowColorConverter with ActionCollection as the
 * parameter, to pick its background.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    public partial class Actions : ContentPage
    {      
        /// <summary>
        /// Builds the visual tree for one action card. It reads the application's "TranslateConverter" and
        /// the page's "AlternativeRowColorConverter" by key, so both must be in those resources
        /// before this runs, or the lookup throws.
        /// </summary>
        object LoadDataTemplate()
        {
			// The frame holds a zero-spacing StackLayout that stacks the details grid above the
			// button strip, so no gap opens between them. Both grids start with a 0.02-star column
			// holding a BoxView bound to Value.StatusColor. The two stripe pieces meet and read as
			// one coloured bar down the card's left edge. In both grids the star weights sum to
			// 1.0 (0.02+0.3+0.68 and 0.02+0.68+0.15+0.15), so each weight acts as a fraction of
			// the width.
			return new Frame
				{
					Content = new StackLayout
						{
							Spacing = 0,
							Children =
								{
								new Grid
										{
											// The right padding of 10 keeps the value text off the
											// card edge. There are eight rows: 5-pixel spacer rows
											// at top and bottom, caption/value rows 1 to 6, and
											// Auto height only on rows 4 and 5 (problem and
											// action), so only those grow with long text. The
											// stripe below is added with Add(view, left, right,
											// top, bottom) as 0,1,0,8, which covers column 0
											// across all eight rows. Every label is added as
											// (column, row).
											Padding = new Thickness(0, 0, 10, 0),
                                            #region row and column definition
                                            ColumnDefinitions =
											{
												new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) },
												new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
												new ColumnDefinition { Width = new GridLength(0.68, GridUnitType.Star) },
											},
											RowDefinitions =
											{
												new RowDefinition { Height = new GridLength(5) },
												new RowDefinition { Height = new GridLength(20) },
												new RowDefinition { Height = new GridLength(20) },
                                                new RowDefinition { Height = new GridLength(20) },
                                                new RowDefinition { Height = GridLength.Auto },
                                                new RowDefinition { Height = GridLength.Auto },
                                                new RowDefinition { Height = new GridLength(20) },  
                                                new RowDefinition { Height = new GridLength(5) },
                                            #endregion
                                            },
											Children =
											{
												//status color
                                                {
                                                    new BoxView()
                                                        .WithBinding(VisualElement.BackgroundColorProperty, "Value.StatusColor"),
                                                    0, 1, 0, 8
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // Caption texts are plain values read from
                                                        // Translate.Lang once for each call of this method,
                                                        // not bindings. A card built earlier keeps the
                                                        // caption it was given. Captions go in column 1 and
                                                        // their values in column 2 of the same row.
                                                        Text = Translate.Lang.Author,
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 1
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.Creator")
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 1
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // The manager value follows a two-step path,
                                                        // Value.VM.Manager.Name, so it shows the Name of
                                                        // whatever object Manager currently refers to.
                                                        Text = Translate.Lang.Manager
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 2
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.Manager.Name")
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 2
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // The status value is the one label whose text
                                                        // passes through TranslateConverter. Its text colour
                                                        // binds to Value.StatusColor instead of
                                                        // Value.TextColor, so it matches the stripe.
                                                        Text = Translate.Lang.Status
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 3
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.Status.Name", (IValueConverter)Application.Current.Resources["TranslateConverter"])
                                                    .WithBinding(Label.TextColorProperty, "Value.StatusColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 3
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // The problem caption and value sit in row 4, one of
                                                        // the two Auto rows, so a multi-line description
                                                        // makes the card taller instead of being held to 20
                                                        // pixels.
                                                        Text = Translate.Lang.Problem
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 4
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.ProblemDescription")
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 4
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // The action row is row 5, the other Auto-height
                                                        // row, sized like the problem row above it.
                                                        Text = Translate.Lang.Action
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 5
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.ActionDescription")
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 5
                                                },
                                                {
                                                    new Label
                                                    {
                                                        // The localisation row is row 6, back to a fixed 20
                                                        // pixels. Below it comes only the 5-pixel bottom
                                                        // spacer, which the stripe also covers.
                                                        Text = Translate.Lang.Localisation
                                                    }
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    1, 6
                                                },
                                                {
                                                    new Label()
                                                    .WithBinding(Label.TextProperty, "Value.VM.Localisation.Name")
                                                    .WithBinding(Label.TextColorProperty, "Value.TextColor")
                                                    .WithBinding(Label.TextDecorationsProperty, "Value.TextDecoration"),
                                                    2, 6
                                                },
                                            }
										},
                                        //chat and edit button
                                        new Grid
                                        {
                                            RowDefinitions =
                                            {
                                                new RowDefinition { Height = new GridLength(40) },
                                            },
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) },
                                                new ColumnDefinition { Width = new GridLength(0.68, GridUnitType.Star) },
                                                new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                                                new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) },
                                            },
                                            Children =
                                            {
                                                {
                                                    new BoxView()
                                                        .WithBinding(VisualElement.BackgroundColorProperty, "Value.StatusColor"),
                                                    0, 0
                                                },
                                                //chat button
                                                {
                                                     new Label
                                                {
                                                    // The glyph is drawn in the font registered under
                                                    // the alias FontAwesomeSolid. It sits in column 2 of
                                                    // the 40-pixel strip, and the empty 0.68-star column
                                                    // 1 pushes it and the edit glyph to the right. The
                                                    // recognizer's CommandParameter is bound to Value,
                                                    // and Xamarin.Forms puts that parameter in the
                                                    // TappedEventArgs it raises, so OpenActionChat
                                                    // receives the card's Value. NativeAnimation turns
                                                    // on the toolkit's platform touch feedback for the
                                                    // label.
                                                    Text = "\uf4b6",
                                                    FontSize = 25,
                                                    TextColor = Color.White,
                                                    FontFamily = "FontAwesomeSolid",
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    HorizontalTextAlignment = TextAlignment.Center,
                                                    GestureRecognizers =
                                                    {
                                                        new TapGestureRecognizer()
                                                            .WithTapped(OpenActionChat)
                                                            .WithBinding(TapGestureRecognizer.CommandParameterProperty, "Value"),
                                                    }
                                                }
                                                .WithValue(TouchEffect.NativeAnimationProperty, true),
                                                    2, 0
                                                },
                                                //edit button
                                                {
                                                     new Label
                                                {
                                                    // The edit glyph uses the FontAwesomeRegular alias
                                                    // and sits in the last column. It calls the same
                                                    // OpenActionEdit handler as the card's double tap,
                                                    // with the same Value parameter, so both paths open
                                                    // the edit view for the same item.
                                                    Text = "\uf044",
                                                    FontSize = 25,
                                                    TextColor = Color.White,
                                                    FontFamily = "FontAwesomeRegular",
                                                    VerticalTextAlignment = TextAlignment.Center,
                                                    HorizontalTextAlignment = TextAlignment.Center,
                                                    GestureRecognizers =
                                                    {
                                                        new TapGestureRecognizer()
                                                            .WithTapped(OpenActionEdit)
                                                            .WithBinding(TapGestureRecognizer.CommandParameterProperty, "Value"),
                                                    }
                                                }
                                                .WithValue(TouchEffect.NativeAnimationProperty, true),
                                                    3, 0
                                                },
                                            }
                                    },
                                },
                        },
					Margin = new Thickness(10, 2, 10, 5),
					CornerRadius = 5,
					Padding = new Thickness(0),
					HasShadow = false,
					GestureRecognizers =
							{
								new TapGestureRecognizer
								{
									// This recognizer sits on the whole frame and fires only on a
									// double tap. A single tap on the card does nothing here,
									// while the two glyphs keep their own single-tap recognizers.
									NumberOfTapsRequired = 2,
                                }
                                .WithTapped(OpenActionEdit)
                                .WithBinding(TapGestureRecognizer.CommandParameterProperty, "Value"),
							},
					}
					.WithBinding(VisualElement.BackgroundColorProperty, ".", (IValueConverter)Resources["AlternativeRowColorConverter"], ActionCollection);
		}
    }

    /// <summary>
    /// Fluent helpers used by the card template. Each one mutates the object it is given and
    /// returns it, which lets the template set bindings and handlers inside collection and object
    /// initializers.
    /// </summary>
    static class TemplateBindingExtensions
    {
        /// <summary>
        /// Generic over BindableObject, so the caller keeps the concrete type (Label, BoxView,
        /// TapGestureRecognizer) and can chain further calls or place the result where that type is
        /// expected.
        /// </summary>
        public static T WithBinding<T>(this T target, BindableProperty property, string path, IValueConverter converter = null, object converterParameter = null) where T : BindableObject
        {
            // A new Binding is created per call with no Source, so it binds to the target's
            // BindingContext. A path of "." binds to the context object itself. A null converter
            // passes the value through unchanged, and the converter parameter is handed to the
            // converter on each conversion.
            target.SetBinding(property, new Binding(path, converter: converter, converterParameter: converterParameter));
            // Returning the target rather than void is what allows the call to appear inside an
            // initializer.
            return target;
        }

        /// <summary>
        /// Sets a plain local value instead of a binding. The template uses it for the attached
        /// TouchEffect.NativeAnimation property on the glyph labels.
        /// </summary>
        public static T WithValue<T>(this T target, BindableProperty property, object value) where T : BindableObject
        {
            // SetValue writes the value once, with nothing tracking the binding context
            // afterwards.
            target.SetValue(property, value);
            return target;
        }

        /// <summary>
        /// Typed to TapGestureRecognizer instead of being generic, because Tapped exists only
        /// there. Its result can still flow into WithBinding, as the template does.
        /// </summary>
        public static TapGestureRecognizer WithTapped(this TapGestureRecognizer recognizer, System.EventHandler handler)
        {
            // Each call adds one more subscription. Calling this twice on the same recognizer runs
            // the handler twice per tap.
            recognizer.Tapped += handler;
            // The same recognizer comes back, so the template can bind its CommandParameter in the
            // same expression.
            return recognizer;
        }
    }
}
