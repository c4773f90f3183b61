using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentFormView : ContentPage
    {
        public DocumentFormView()
        {
            // Builds the XAML tree, creating the DocumentFormVM binding context and named
            // elements.
            InitializeComponent();
        }
    }
}
