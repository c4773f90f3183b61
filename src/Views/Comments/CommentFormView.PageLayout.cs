/*
 * Builds the comment form page entirely in code, with a new view model as its binding context.
 * Domain and poste icon rows, an editor with a speech toggle, storage usage, a media button,
 * attachments and linked documents stack inside a scroll view above a close and publish bar.
 * Repeated rows come from template classes whose LoadDataTemplate makes one bound label per item.
 */
using Newtonsoft.Json;
using RenveTec.Translate;
using RenveTec.ViewModels.Comments;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace RenveTec.Views.Comments
{
    public partial class CommentFormView : ContentPage
    {
        private CommentFormVM RootContext;
        private StackLayout EditorContainer;
        private StackLayout MediaInfoCollection;
        private StackLayout LinkedDocumentsCollection;

        private void InitializeComponent()
        {
            RootContext = new CommentFormVM();
            // The row templates find the view model by this name.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("RootContext", RootContext);
            this.SetBinding(TitleProperty, "Title");
            BindingContext = RootContext;

            var formLayout = new StackLayout
            {
                Padding = new Thickness(15)
            };

            var domainLayout = new FlexLayout
            {
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 15)
            };
            domainLayout.SetBinding(BindableLayout.ItemsSourceProperty, "CommentForm.DomainSelection.Items");
            BindableLayout.SetItemTemplate(domainLayout, new DataTemplate(new DomainItemTemplate { Root = this }.LoadDataTemplate));
            formLayout.Children.Add(domainLayout);

            var posteLayout = new FlexLayout
            {
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(30, 0, 30, 15)
            };
            posteLayout.SetBinding(BindableLayout.ItemsSourceProperty, "CommentForm.PosteSelection.Items");
            posteLayout.SetBinding(IsVisibleProperty, "IsCreate");
            BindableLayout.SetItemTemplate(posteLayout, new DataTemplate(new PosteItemTemplate { Root = this }.LoadDataTemplate));
            formLayout.Children.Add(posteLayout);

            var editorGrid = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 15)
            };
            editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) });
            editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });

            EditorContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            Grid.SetColumn(EditorContainer, 0);

            var editor = new Editor
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Placeholder = Lang.Comment,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 150
            };
            editor.SetBinding(Editor.TextProperty, "CommentForm.Content");
            editor.SetBinding(WidthRequestProperty, new Binding("Width", source: EditorContainer));
            EditorContainer.Children.Add(editor);
            editorGrid.Children.Add(EditorContainer);

            var speechLayout = new StackLayout();
            Grid.SetColumn(speechLayout, 1);

            var speechLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                Text = "\uF130",
                TextColor = Color.White,
                FontFamily = "FontAwesomeSolid",
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            speechLabel.SetBinding(IsEnabledProperty, new Binding("SpeechToggleRunning", converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
            var speechTap = new TapGestureRecognizer();
            speechTap.Tapped += SpeechToggled;
            speechLabel.GestureRecognizers.Add(speechTap);
            speechLayout.Children.Add(speechLabel);
            editorGrid.Children.Add(speechLayout);

            var requiredLabel = new Label
            {
                Text = "*",
                TextColor = (Color)Application.Current.Resources["RedTextColor"],
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(requiredLabel, 2);
            editorGrid.Children.Add(requiredLabel);
            formLayout.Children.Add(editorGrid);

            var mediaLayout = new FlexLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 0),
                Direction = FlexDirection.Row
            };

            var storageLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            FlexLayout.SetBasis(storageLayout, new FlexBasis(0.8f, true));

            var storageLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            storageLabel.SetBinding(Label.TextProperty, "CommentForm.StorageChecking.StorageLabel");
            storageLabel.SetBinding(Label.TextColorProperty, "CommentForm.StorageChecking.UsageColor");
            storageLayout.Children.Add(storageLabel);

            storageLayout.Children.Add(new Label
            {
                Text = "/",
                TextColor = Color.White,
                Margin = new Thickness(5, 0, 5, 0),
                VerticalTextAlignment = TextAlignment.Center
            });

            var storageLimitLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            storageLimitLabel.SetBinding(Label.TextProperty, "CommentForm.StorageChecking.StorageLimit");
            storageLayout.Children.Add(storageLimitLabel);

            storageLayout.Children.Add(new Label
            {
                Text = "Mo",
                TextColor = Color.White,
                Margin = new Thickness(5, 0, 5, 0),
                VerticalTextAlignment = TextAlignment.Center
            });
            mediaLayout.Children.Add(storageLayout);

            var takeMediaLabel = new Label
            {
                Text = "\uF319",
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["BlueTheme"],
                WidthRequest = 60,
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(takeMediaLabel, new FlexBasis(0.2f, true));
            var takeMediaTap = new TapGestureRecognizer();
            takeMediaTap.SetBinding(TapGestureRecognizer.CommandProperty, "TakeMediaCommand");
            takeMediaLabel.GestureRecognizers.Add(takeMediaTap);
            mediaLayout.Children.Add(takeMediaLabel);
            formLayout.Children.Add(mediaLayout);

            MediaInfoCollection = new StackLayout();
            MediaInfoCollection.SetBinding(BindableLayout.ItemsSourceProperty, "CommentForm.MediaInfoList");
            BindableLayout.SetItemTemplate(MediaInfoCollection, new DataTemplate(new AttachmentItemTemplate { Root = this }.LoadDataTemplate));
            formLayout.Children.Add(MediaInfoCollection);

            var linkedDocumentsLabel = new Label
            {
                Text = Lang.LinkedDocuments,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 20, 0, 0)
            };
            linkedDocumentsLabel.SetBinding(IsVisibleProperty, "HasLinkedDocument");
            formLayout.Children.Add(linkedDocumentsLabel);

            LinkedDocumentsCollection = new StackLayout();
            LinkedDocumentsCollection.SetBinding(BindableLayout.ItemsSourceProperty, "LinkedDocuments");
            BindableLayout.SetItemTemplate(LinkedDocumentsCollection, LinkedDocumentTemplate);
            formLayout.Children.Add(LinkedDocumentsCollection);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = formLayout
            };

            var buttonsGrid = new Grid();
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            var closeLabel = new Label
            {
                Text = "\uF00D",
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["FadRed"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HeightRequest = 50
            };
            Grid.SetColumn(closeLabel, 0);
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += Close;
            closeLabel.GestureRecognizers.Add(closeTap);
            buttonsGrid.Children.Add(closeLabel);

            var publishLabel = new Label
            {
                Text = "\uF00C",
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HeightRequest = 50
            };
            Grid.SetColumn(publishLabel, 2);
            publishLabel.SetBinding(BackgroundColorProperty, new Binding("CommentForm.CanCreateComment", converter: (IValueConverter)Application.Current.Resources["EnableColorConverter"]));
            publishLabel.SetBinding(IsEnabledProperty, "CommentForm.CanCreateComment");
            var publishTap = new TapGestureRecognizer();
            publishTap.Tapped += PublishComment;
            publishLabel.GestureRecognizers.Add(publishTap);
            buttonsGrid.Children.Add(publishLabel);

            var buttonsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End
            };
            buttonsLayout.Children.Add(buttonsGrid);

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(scrollView);
            rootLayout.Children.Add(buttonsLayout);

            Content = rootLayout;
        }

        private sealed partial class AttachmentItemTemplate
        {
            internal CommentFormView Root;
            private object[] parentValues => new object[] { Root };
        }

        /// <summary>
        /// Icon of one domain (or poste) to pick; the tap selects it.
        /// </summary>
        private class DomainItemTemplate
        {
            internal CommentFormView Root;
            /// <summary>
            /// As a relative basis, 1/6 gives each icon a sixth of the row width, so six fit per
            /// line.
            /// </summary>
            protected virtual float Basis => 1f / 6;

            internal object LoadDataTemplate()
            {
                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 50,
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 12
                };
                FlexLayout.SetBasis(label, new FlexBasis(Basis, true));
                label.SetBinding(Label.TextProperty, "Value.ObjectItem.Icon");
                label.SetBinding(Label.TextColorProperty, "Value.ObjectItem.HexColor");
                label.SetBinding(BackgroundColorProperty, "Value.BackgroundColor");
                var tap = new TapGestureRecognizer();
                // Each item carries its own command, so a tap runs the selection held by that item
                // rather than code in this view.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "Value.Command");
                label.GestureRecognizers.Add(tap);
                return label;
            }
        }

        private class PosteItemTemplate : DomainItemTemplate
        {
            /// <summary>
            /// A quarter of the row width, so four poste icons fit per line.
            /// </summary>
            protected override float Basis => 0.25f;
        }
    }
}
