using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTecCommon.Models;
using RenveTec.Services;
using RenveTecCommon.Models.Responses;

namespace RenveTec.Views.Actions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionFormView : ContentPage
    {
    }
}
