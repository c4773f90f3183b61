/*
 * Runs a document form page and hands its view model, taken from the page's binding context, the
 * confirm command and folder ID. Publishing pops the page, opens the treatment queue popup, then
 * publishes; closing deletes media first. Expanders are tracked with their header icon so that
 * only one stays open, and the scroll view animates to the one being opened.
 */
using RenveTec.ViewModels.Documents;
using RenveTec.ViewModels.GlobalUser;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentFormView : ContentPage
    {
        private readonly DocumentFormVM CurrBindingContext;
        private Tuple<Expander, Label> OpenedExpanderWithIcon;

        public DocumentFormView(ICommand createConfirmCommand, int folderID)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(MediaInfoCollection, CreateMediaItemTemplate());
            SaveInExpander.ContentTemplate = new DataTemplate(CreateFolderByAreaList);
            // The as-cast gives null for any other context type, and the next line would then
            // throw.
            CurrBindingContext = BindingContext as DocumentFormVM;
            // Set before Init so the command is already present when Init runs.
            CurrBindingContext.CreateCallbackCommand = createConfirmCommand;
            CurrBindingContext.Init(folderID);
        }

        #region Event Handler
        public void PublishDocument(object sender, EventArgs args)
        {
            Navigation.PopAsync();
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
            CurrBindingContext.Publish();
        }

        public void Close(object sender, EventArgs args)
        {
            CurrBindingContext.DeleteMediaCommand.Execute(null);
            Navigation.PopAsync();
        }

        public void ToggleExpander(object sender, EventArgs args)
        {
            // The sender must be the header FlexLayout, with the Expander as its grandparent.
            ToggleExpanderAnimated((sender as FlexLayout).Parent.Parent as Expander);
        }
        #endregion


        #region Methods
        private void ToggleExpanderAnimated(Expander expander)
        {
            // The header's second child must be the Label used as the arrow icon.
            Label expanderIcon = (Label)(expander.Header as FlexLayout).Children[1];
            // Any rotation other than 0, such as 90 during a running animation, flips to 0.
            int angle = expanderIcon.Rotation == 0 ? 180 : 0;

            expanderIcon.RotateTo(angle, 200);

            double otherExpanderHeight = 0;
            double otherExpanderY = 0;
            if (OpenedExpanderWithIcon is not null && OpenedExpanderWithIcon.Item1 != expander)
            {
                Expander otherExpander = OpenedExpanderWithIcon.Item1;
                // Height is read before collapsing, while the content is still laid out.
                otherExpanderHeight = otherExpander.Content.Height;
                otherExpander.IsExpanded = false;
                otherExpanderY = otherExpander.Y;

                OpenedExpanderWithIcon.Item2.RotateTo(0, 200);
                OpenedExpanderWithIcon = null;
            }

            // IsExpanded still holds the state before this tap, so false means this expander is
            // being opened.
            if (!expander.IsExpanded)
            {
                double scrollTo = expander.Y;
                // Other expander at Y 100 with content height 300, this one at Y 500: scroll
                // target is 200, because the collapse above shifts this one up.
                if (expander.Y > otherExpanderY)
                    scrollTo = expander.Y - otherExpanderHeight;

                //====Scroll to that Y position====
                Animation animation = new(
                    (y) => { scrollView.ScrollToAsync(0, y, false); },
                    start: scrollView.ScrollY,
                    end: scrollTo
                );
                animation.Commit(this, "Scroll", rate: 16, length: 700, easing: Easing.SinIn);

                OpenedExpanderWithIcon = new(expander, expanderIcon);
            }
            else
                OpenedExpanderWithIcon = null;
        }
        #endregion
    }
}
