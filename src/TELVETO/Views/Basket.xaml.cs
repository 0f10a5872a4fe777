using TELVETO;
using TELVETO.LocalData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TELVETO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketPage : ContentPage
    {
        public BasketPage()
        {
            InitializeComponent();
        }
    }
}
