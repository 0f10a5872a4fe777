/*
 * Xamarin.Forms page that creates a fresh PaymentWindowViewModel as its binding context, then
 * loads its XAML layout.
 */
using TELVETO.ViewModel;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace TELVETO
{
	public partial class PaymentWindowView : ContentPage
	{
		public PaymentWindowView()
		{
			BindingContext = new PaymentWindowViewModel();
            InitializeComponent();
		}
	}
}
