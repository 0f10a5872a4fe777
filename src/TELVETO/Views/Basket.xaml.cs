using TELVETO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    public partial class BasketPage : ContentPage
    {
    }
}
