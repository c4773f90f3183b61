/*
 * Parameterless constructor that builds this page's controls from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Documents
{
    public partial class DocumentFormView : ContentPage
    {
        public DocumentFormView()
        {
            InitializeComponent();
        }
    }
}
