using System.Runtime.CompilerServices;
using FFImageLoading;
using FFImageLoading.Work;
using TELVETO.Common;
using TELVETO.Helper;
using TELVETO.Model;
using TELVETO.ViewModels;
using TELVETO.WebFonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProductCatalog : ContentPage
    {
    }
}
