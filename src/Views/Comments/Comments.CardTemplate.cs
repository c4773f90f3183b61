/*
 * Builds the item template for the comment list. Each item becomes a rounded Frame around a grid:
 * its first three rows pair a translated caption with a label bound to the item's creator,
 * indicator name and content. The last row holds an edit icon whose tap calls OpenCommentEdit with
 * the item's Value. The card background comes from a row colour converter that is given
 * CommentCollection.
 */
using RenveTec.ViewModels.Comments;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    public partial class Comments : ContentPage
    {
        public DataTemplate LoadDataTemplate()
      {
           // The factory lambda runs once per displayed item, so every card gets its own labels,
           // gesture recognizer and frame instead of sharing instances.
           return new DataTemplate(() =>
            {
                // The 0.3/0.7 star widths give captions 30% and values 70% of the width; three
                // fixed 20-unit rows hold the text and the star row takes the remaining height for
                // the actions.
                var grid = new Grid
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{Height = new GridLength(20) },
                        new RowDefinition{Height = new GridLength(20) },
                        new RowDefinition{Height = new GridLength(20) },
                        new RowDefinition{Height = GridLength.Star }
                    }
                };

                grid.Children.Add(new Label{
                    Text = Translate.Lang.Author,
                    TextColor = Color.White,
                    FontSize = 15
                }, 0, 0);

                var creatorLabel = new Label {
                    TextColor = Color.White,
                    FontSize = 15
                };
                // The path resolves against each item's BindingContext, so items must expose
                // Value.VM for these labels to show text.
                creatorLabel.SetBinding(Label.TextProperty, "Value.VM.Creator");
                grid.Children.Add(creatorLabel, 1, 0);

                grid.Children.Add(new Label {
                    Text = Translate.Lang.Indicator,
                    TextColor = Color.White,
                    FontSize = 15
                }, 0, 1);

                var indicatorLabel = new Label {
                    TextColor = Color.White,
                    FontSize = 15
                };
                indicatorLabel.SetBinding(Label.TextProperty, "Value.VM.IndicatorName");
                grid.Children.Add(indicatorLabel, 1, 1);

                grid.Children.Add(new Label {
                    Text = Translate.Lang.Comment,
                    TextColor = Color.White,
                    FontSize = 15
                }, 0, 2);

                var contentLabel = new Label {
                    TextColor = Color.White,
                    FontSize = 15
                };
                contentLabel.SetBinding(Label.TextProperty, "Value.VM.Content");
                grid.Children.Add(contentLabel, 1, 2);

                var editLabel = new Label{
                    Text = "\uF044",
                    TextColor = Color.White,
                    FontFamily = "FontAwesomeRegular",
                    FontSize = 25,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // A relative basis of 0.1 asks the FlexLayout for 10% of its main-axis length for
                // the icon.
                FlexLayout.SetBasis(editLabel, new FlexBasis(0.1f, true));
                TouchEffect.SetNativeAnimation(editLabel, true);

                var editTap = new TapGestureRecognizer();
                editTap.Tapped += OpenCommentEdit;
                // Binding CommandParameter to Value lets OpenCommentEdit read which comment was
                // tapped through the Tapped event arguments.
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Value");
                editLabel.GestureRecognizers.Add(editTap);

                var actions = new FlexLayout{
                    JustifyContent = FlexJustify.End,
                    AlignItems = FlexAlignItems.End,
                    Children = { editLabel }
                };
                // Arguments are left, right, top, bottom, so the actions span both columns in row
                // 3.
                grid.Children.Add(actions, 0, 2, 3, 4);

                object rowColorConverter;
                // Page resources are checked first; the application-level indexer throws if the
                // key exists in neither dictionary.
                if (!Resources.TryGetValue("AlternativeRowColorConverter", out rowColorConverter))
                {
                    rowColorConverter = Application.Current.Resources["AlternativeRowColorConverter"];
                }

                var root = new Frame
                {
                    CornerRadius = 5,
                    Margin = new Thickness(10, 2, 10, 5),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    Content = grid
                };
                // The "." path hands the whole item to the converter; CommentCollection is read
                // when each card is built, so later replacing that property does not reach
                // existing cards.
                root.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".",
                    converter: (IValueConverter)rowColorConverter,
                    converterParameter: CommentCollection));
                return root;
            });
      }
    }
}
