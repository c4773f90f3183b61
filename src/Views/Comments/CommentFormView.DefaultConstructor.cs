using RenveTec.ViewModels.Comments;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    public partial class CommentFormView : ContentPage
    {
        /// <summary>
        /// Builds the page; InitializeComponent creates the CommentFormVM binding context.
        /// </summary>
        public CommentFormView()
        {
            // Must run first so the named elements and the view model exist before any use.
            InitializeComponent();
        }
    }
}
