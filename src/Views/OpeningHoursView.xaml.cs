/*
 * Xamarin.Forms page that gives itself a new OpeningHoursViewModel as binding context, then builds
 * its XAML-defined layout.
 */
using TELVETO.Localization;
using TELVETO.ViewModel;
using TELVETO.CustomViews;
using Xamarin.Forms;

namespace TELVETO
{
    public partial class OpeningHoursView : ContentPage
    {
        public OpeningHoursView()
        {
            this.BindingContext = new OpeningHoursViewModel();
            InitializeComponent();
        }
    }
}
