/*
 * Gives the partial comment form page a settable CommentForm property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Logic.EntityCreation;

namespace RenveTec.Views.Comments
{
    public partial class CommentFormView : ContentPage
    {
        /// <summary>
        /// A plain auto-property, so assigning it raises no change notification.
        /// </summary>
        public CommentForm CommentForm { get; set; }
    }
}
