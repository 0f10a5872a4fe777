/*
 * Builds a page with a half-transparent black background and binds it to a new notification view
 * model.
 */
using TELVETO.ViewModel;
using Xamarin.Forms;

namespace TELVETO.Views
{
    public partial class InAppNotificationView : ContentPage
    {
        public InAppNotificationView()
        {
            // Alpha 0.5 lets whatever is behind the page show through.
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            BindingContext = new InAppNotificationViewModel();
            InitializeComponent();
        }
    }
}
