using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Models.PCS;
using RenveTec.Services;
using RenveTec.Presenters;
using RenveTec.Controls;
using RenveTec.Resources;

namespace RenveTec.Views.Comments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentFormView : ContentPage
    {
        /// <summary>
        /// Plain auto-property with no change notification, so assigning it after display won't
        /// refresh bindings.
        /// </summary>
        public CommentForm CommentForm { get; set; }
    }
}
