using Newtonsoft.Json;
using RenveTec.Services.Interfaces;
using RenveTec.Translate;
using RenveTec.ViewModels.Comments;
using RenveTecCommon.Model.Comments.Detail;
using RenveTecCommon.Model.Medias;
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

namespace RenveTec.Views.Comments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentFormView : ContentPage
    {
        private readonly IPopupNavigation _popupNavigation;
        private readonly INotificationService _notificationService;
        private readonly ISpeechService _speechService;

        private CommentFormVM RootContext;
        private StackLayout EditorContainer;
        private StackLayout MediaInfoCollection;
        private StackLayout LinkedDocumentsCollection;

        [ExcludeFromCodeCoverage]
        public CommentFormView()
        {
            _popupNavigation = DependencyService.Resolve<IPopupNavigation>();
            _notificationService = DependencyService.Resolve<INotificationService>();
            _speechService = DependencyService.Resolve<ISpeechService>();
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            RootContext = new CommentFormVM();
            SetBinding(TitleProperty, "Title");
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
            BindableLayout.SetItemTemplate(MediaInfoCollection, new DataTemplate(new MediaInfoItemTemplate { Root = this }.LoadDataTemplate));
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
            BindableLayout.SetItemTemplate(LinkedDocumentsCollection, new DataTemplate(new LinkedDocumentItemTemplate { Root = this }.LoadDataTemplate));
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

        [ExcludeFromCodeCoverage]
        protected override void OnAppearing()
        {
            base.OnAppearing();
            RootContext.OnAppearing();
        }

        [ExcludeFromCodeCoverage]
        protected override bool OnBackButtonPressed()
        {
            // Returning true keeps the page open, so the hardware back button can only close it
            // through the confirmation.
            RootContext.ConfirmBeforeClosing();
            return true;
        }

        [ExcludeFromCodeCoverage]
        private async void Close(object sender, EventArgs e) => await RootContext.ConfirmBeforeClosing();

        [ExcludeFromCodeCoverage]
        private async void PublishComment(object sender, EventArgs e)
        {
            // Only a dictionary-shaped ExtendedObject can carry the flags below; any other value
            // publishes directly, with no confirmation popup.
            if (RootContext.ExtendedObject is IDictionary<string, object> v)
            {
                // These flags are keyed by presence alone; their stored values are never read.
                bool requireLinkedDocument = v.Keys.Contains("RequireLinkedDocument");
                bool isBordereau = v.Keys.Contains("IsBordereau");
                // A bordereau always counts as technical, even when IsTechnical is absent.
                bool isTechnical = isBordereau || v.Keys.Contains("IsTechnical");
                bool isIframe = v.Keys.Contains("IsIframe");

                // The popup opens only when a "Media" entry exists and holds
                // HasInternetConnection. That value must be a bool, or the cast below throws.
                if (v.FirstOrDefault(o => o.Key == "Media").Value is IDictionary<string, object> media && media.Keys.Contains("HasInternetConnection"))
                {
                    bool hasInternetConnection = (bool)media["HasInternetConnection"];
                    // The popup's confirmed station and date are written back into the same
                    // dictionary the view model reads.
                    void onSucceed(ChangeValuesEventArgs e)
                    {
                        v["PosteSelectedId"] = e.PosteSelectedId;
                        v["CommentDateTime"] = e.CommentDateTime;
                    }

                    // A bordereau always passes false for the connection flag, whatever the device
                    // reports.
                    await _popupNavigation.PushAsync(new CommentCounterView(hasInternetConnection && !isBordereau, requireLinkedDocument, isTechnical, isIframe, onSucceed));
                }
                else
                    await RootContext.PublishComment();
            }
            else
                await RootContext.PublishComment();
        }

        [ExcludeFromCodeCoverage]
        private async void SpeechToggled(object sender, EventArgs e)
        {
            // This is a snapshot taken at tap time. The handlers below capture these locals, so
            // ToggleFinish restores this text and this running state.
            bool _toggle = RootContext.SpeechToggleRunning;
            // Null content becomes empty so that later concatenation never yields "null".
            string _textContent = RootContext.CommentForm.Content == null ? "" : RootContext.CommentForm.Content;
            bool _awaitComment = false;
            bool _working = false;
            bool _playSound = false;

            if(!_toggle)
            {
                _speechService.ToggleFinish += (sender, e) => 
                {
                    _playSound = false;
                    RootContext.CommentForm.Content = _textContent;
                    RootContext.SpeechToggleRunning = _toggle;
                };

                _speechService.SoundFinish += async (sender, e) =>
                {
                    // The first SoundFinish after the start sound begins capture. A later one
                    // while capture is still working plays the error sound instead.
                    if (_awaitComment)
                    {
                        _awaitComment = false;
                        _working = true;

                        bool speechToggleRunning = false;
                        // This loop calls ToggleListening until the service reports it is no
                        // longer listening. Each pass grows the editor by 5 up to 150, e.g. 140 →
                        // 145 → 150.
                        _ = Task.Factory.StartNew(() =>
                        {
                            while (!speechToggleRunning)
                            {
                                if (!_speechService.IsListening)
                                {
                                    speechToggleRunning = true;
                                    _playSound = true;
                                }
                                else
                                    _speechService.ToggleListening();

                                if (EditorContainer.Height >= 150)
                                    EditorContainer.HeightRequest = 150;
                                else
                                    EditorContainer.HeightRequest = EditorContainer.Height + 5;
                            }
                        });

                        // The success sound repeats every 500 ms until a result or ToggleFinish
                        // clears _playSound.
                        _ = Task.Factory.StartNew(async () =>
                        {
                            while (_playSound)
                            {
                                _speechService.ToggledSuccessSound();
                                await Task.Delay(500);
                            }
                        });

                        _speechService.CaptureCommentReceive += (sender, e) =>
                        {
                            // Dictated text is appended after one space to the snapshot, not to
                            // the current text. For example, "abc" plus "def" gives "abc def".
                            RootContext.CommentForm.Content = _textContent + " " + e.Comment;

                            if (_playSound)
                                _playSound = false;

                            if (_working)
                                _working = false;
                        };
                    }
                    else if(_working)
                        _speechService.ToggledErrorSound();
                };

                _speechService.PlayStartFinishSound();
                // This is set right after the start sound is requested, so the SoundFinish that
                // follows starts the capture.
                _awaitComment = true;
            }
            else if(_working)
                _speechService.ToggleListening();
            else
                _speechService.ToggleFinishedSound();
        }
    }
}
