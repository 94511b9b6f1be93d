using Newtonsoft.Json;
using NormeDor.Models;
using NormeDor.Models.AccountModel;
using NormeDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListMedsPage : ContentPage
    {

    }
}
