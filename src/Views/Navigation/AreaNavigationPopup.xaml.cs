/*
 * Shows the area hierarchy from the shared GlobalUserVM singleton as a tree of nested expanders
 * inside a popup, and lets the user jump to an area. The tree is rebuilt from
 * GlobalUserVM.Instance.CurrentArea each time the "areaListChange" message arrives. CreateExpander
 * recurses through Area.Children, and GetExpanderHeader builds each header row with a tap that
 * rotates its toggle label and a go-to label that closes the popup and changes the current area.
 */
using RenveTec.Logic.Behavior;

using System;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreaNavigationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public AreaNavigationPopup()
        {
            InitializeComponent();
            
            BindingContext = GlobalUserVM.Instance;
            
            // The subscription is keyed to this page instance. Each message rebuilds the tree from
            // CurrentArea, then passes that same area back to ChangeCurrentArea with a null second
            // argument.
            MessagingCenter.Subscribe<GlobalUserVM>(this, "areaListChange", sender =>
            {
                UpdateView(GlobalUserVM.Instance.CurrentArea);
                GlobalUserVM.Instance.ChangeCurrentArea(GlobalUserVM.Instance.CurrentArea, null);
            });
            
        }

        /// <summary>
        /// Replaces the whole tree on every call. Only the root expander is set to expanded, and
        /// nested expanders keep their default state.
        /// </summary>
        private void UpdateView(Area rootArea)
        {
            AreaListContainer.Children.Clear();
            AreaListContainer.Children.Add(CreateExpander(rootArea));
            if (AreaListContainer.Children[0] != null)
            {
                (AreaListContainer.Children[0] as Expander).IsExpanded = true;
            }
        }

        private Expander CreateExpander(Area area)
        {
            Expander expander = new Expander();
            // A null or empty Children list both count as having no children, which decides the
            // header icons.
            bool haveChildren = area.Children != null && area.Children.Count > 0;
            expander.Header = GetExpanderHeader(area, haveChildren);
            
            // A non-null but empty list still gets an empty column as content. Only null skips the
            // content.
            if (area.Children != null)
            {
                FlexLayout flexLayout = new FlexLayout()
                {
                    Direction = FlexDirection.Column,
                    Margin = new Thickness(area.Level * 5, 0, 0, 0)
                };

                foreach (var childArea in area.Children)
                {
                    flexLayout.Children.Add(CreateExpander(childArea));
                }
                expander.Content = flexLayout;
            }
            return expander;
        }


        /// <summary>
        /// The four relative bases add up to 1.0, so the row is split 10% toggle, 10% icon, 60%
        /// name and 20% go-to.
        /// </summary>
        private FlexLayout GetExpanderHeader(Area area, bool haveChildren)
        {
            FlexLayout flex = new FlexLayout()
            {
                BackgroundColor = Constants.GetColor("LightDarkTheme"),
                Direction = FlexDirection.Row,
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(5, 0, 5, 0),
                HeightRequest = 50,
                JustifyContent = FlexJustify.SpaceBetween
            };

            // The empty label keeps the first slot filled for leaf areas, so every header has four
            // children and the columns line up.
            Label toggle = new Label()
            {
                Text = "",
            };
            
            if (haveChildren)
            {
                toggle = new Label()
                {
                    Text = "\uf077",
                    FontFamily = "FontAwesomeSolid",
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            FlexLayout.SetBasis(toggle, new FlexBasis(0.1f, true));
            flex.Children.Add(toggle);
            
            var typeIcon = new Image()
            {
                Source = area.Parent == null ? "factory_70px.png"
                    : haveChildren ? "area_70px.png" 
                        : "machine_70px.png",
                Margin = new Thickness(0,5,0,5)
            };
            FlexLayout.SetBasis(typeIcon, new FlexBasis(0.1f, true));
            flex.Children.Add(typeIcon);

            var label = new Label()
            {
                Text = area.VM.Name,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            FlexLayout.SetBasis(label, new FlexBasis(0.6f, true));
            flex.Children.Add(label);

            Label goToArea = new Label
            {
                Text = "\uf32b",
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.End
            };
            goToArea.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // The popup is closed first. The tab is then switched, but only when Parent is
                    // a MainTabPage, and the area changes last.
                    await PopupNavigation.Instance.PopAsync();
                    if (Parent is MainTabPage mainTabPage)
                    {
                        // CurrentTab is cast to int and used directly as an index into the tab
                        // page's Children.
                        int indexCurrentPage = (int) GlobalUserVM.Instance.CurrentTab;
                        mainTabPage.CurrentPage = mainTabPage.Children[indexCurrentPage];
                    }

                    GlobalUserVM.Instance.ChangeCurrentArea(area, null);
                })
            });
            
            FlexLayout.SetBasis(goToArea, new FlexBasis(0.2f, true));
            flex.Children.Add(goToArea);

            flex.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((parameter) =>
                {
                    // This expects the Expander to sit exactly two parents above the header row.
                    ToggleExpander(flex.Parent.Parent as Expander);
                }, (parameter) => true)
            });

            return flex;
        }

        private void ToggleExpander(Expander expander)
        {
            var layout = expander.Header as FlexLayout;
            // Headers built by GetExpanderHeader always have four children, so this check passes
            // for them, including leaf rows whose toggle label is empty.
            if (layout.Children.Count >= 4)
            {
                var toggle = layout.Children[0] as Label;
                // A rotation of 0 turns the label to 180. Any other value sends it back to 0,
                // animated over 200 ms and not awaited.
                int rotation = toggle.Rotation == 0 ? 180 : 0;
                toggle.RotateTo(rotation, 200);
            }
        }

        private void OpenSiteList(object sender, EventArgs args)
        {
            Constants.OpenPopup(new SiteChoicePopup());
        }


        private void ClosePopup(object sender, EventArgs e)
        {
            Constants.ClosePopup();
        }
        
        /// <summary>
        /// Does the same as ClosePopup, but is public and takes no event arguments, so other code
        /// can call it directly.
        /// </summary>
        public void ClosePopupSlide()
        {
            Constants.ClosePopup();
        }
    }
}
