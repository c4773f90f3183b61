/*
 * Code-behind for the comments page: it takes the CommentsVM the XAML sets as BindingContext,
 * gives it the page's named CommentCollection element, and binds the header to the shared
 * GlobalUserVM instance. Tap handlers open popups held by either view model, or push a
 * CommentFormView carrying the create or edit confirm command.
 */
using RenveTec.ViewModels;
using RenveTec.ViewModels.Comments;
using RenveTec.ViewModels.GlobalUser;
using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comments : ContentPage
    {
        CommentsVM CurrBindingContext;
        protected ResourceManager TranslateManager = new ResourceManager(typeof(Translate.Lang));

        public Comments()
        {
            // InitializeComponent must run first, since it creates the BindingContext and
            // CommentCollection; a non-CommentsVM context makes the as-cast null and the next line
            // throw.
            InitializeComponent();
            CurrBindingContext = (BindingContext as CommentsVM);
            CurrBindingContext.CommentCollection = CommentCollection;
            viewHeader.BindingContext = GlobalUserVM.Instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including return from a pushed comment form, so the tab
            // resets each time.
            GlobalUserVM.Instance.CurrentTab = Logic.Enum.TabAvailable.Comments;
        }

        private void OpenAreaNavigation(Object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.AreaNavigationPopup);
        }

        private void OpenTreatments(Object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
        }

        private void OpenNotifications(Object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.NotificationsPopup);
        }


        public void OpenFilters(Object sender, EventArgs args)
        {
            Constants.OpenPopup(CurrBindingContext.FiltersPopup);
        }

        public void OpenCommentCreation(Object sender, EventArgs args)
        {
            Navigation.PushAsync(new CommentFormView(CurrBindingContext.CreateConfirmCommand));
        }

        public void OpenCommentEdit(Object sender, EventArgs args)
        {
            // The parameter comes from the tap gesture; a non-Comment value becomes null here.
            Models.Comment currComment = ((TappedEventArgs)args).Parameter as Models.Comment;
            Navigation.PushAsync(new CommentFormView(CurrBindingContext.EditConfirmCommand, currComment));
        }
    }
}
