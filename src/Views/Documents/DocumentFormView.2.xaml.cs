using RenveTec.ViewModels.Documents;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.Views.Documents
{
    public partial class DocumentFormView : ContentPage
    {
    }
}
