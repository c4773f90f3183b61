/*
 * Builds the folder-picker list: a grouped, vertically scrolling CollectionView bound to
 * DocumentForm.FolderByAreaGroup on the page's binding context. Each group gets a bold header
 * showing its AreaName. Each item is a fixed-height row holding an icon glyph and a folder name.
 * Tapping a row runs that item's Command.
 */
using RenveTec.ViewModels.Documents;
using Xamarin.Forms;

namespace RenveTec.Views.Documents
{
    public partial class DocumentFormView : ContentPage
    {
        private object CreateFolderByAreaList()
        {
            var collectionView = new CollectionView();
            // The path is resolved against the page's BindingContext. Because IsGrouped is set,
            // each element of the source is a group whose items become rows.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DocumentForm.FolderByAreaGroup");
            collectionView.BackgroundColor = Color.White;
            collectionView.IsGrouped = true;
            collectionView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            collectionView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 0d };
            // The factory runs once per header, and each header's binding context is its group
            // object.
            collectionView.GroupHeaderTemplate = new DataTemplate(CreateAreaHeader);
            collectionView.ItemTemplate = new DataTemplate(CreateFolderItem);
            return collectionView;
        }

        private static object CreateAreaHeader()
        {
            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 25d,
                TextColor = Color.Black
            };
            label.SetBinding(Label.TextProperty, "AreaName");
            return label;
        }

        private static object CreateFolderItem()
        {
            var layout = new FlexLayout { HeightRequest = 40d };

            var tapGesture = new TapGestureRecognizer();
            // The gesture covers the whole row and sets no CommandParameter, so the item's Command
            // runs without arguments.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
            layout.GestureRecognizers.Add(tapGesture);

            var iconLabel = new Label
            {
                Text = "\uF093",
                FontFamily = "FontAwesomeRegular",
                BackgroundColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20d
            };
            // Relative bases split the row 15/85, so a 400-unit-wide row gives 60 to the icon and
            // 340 to the name.
            FlexLayout.SetBasis(iconLabel, new FlexBasis(0.15f, true));
            // The item's BackgroundColor tints the glyph itself, while the label background stays
            // white.
            iconLabel.SetBinding(Label.TextColorProperty, "BackgroundColor");
            layout.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 15d
            };
            FlexLayout.SetBasis(nameLabel, new FlexBasis(0.85f, true));
            nameLabel.SetBinding(Label.PaddingProperty, "Padding");
            nameLabel.SetBinding(Label.TextProperty, "ObjectItem.Name");
            // Only the name label is disabled; the row's tap gesture still fires.
            nameLabel.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
            layout.Children.Add(nameLabel);

            return layout;
        }
    }
}
