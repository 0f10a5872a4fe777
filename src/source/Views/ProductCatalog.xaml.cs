using System.Runtime.CompilerServices;
using FFImageLoading;
using FFImageLoading.Work;
using TELVETO.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class ProductCatalog : ContentPage
    {
    }
}
