using System.Windows.Input;
using MvvmHelpers;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// View model of the in-app notice that offers the deals.
    /// </summary>
    public class InAppNotificationViewModel : BaseViewModel
    {
        private ICommand closeModal;

        public ICommand CloseModal { get => closeModal; }

        public InAppNotificationViewModel()
        {
            //Close the notice and open the deals
            closeModal = new Command(async () =>
            {
                // The notice is popped without animation before the deals are pushed, so the deals
                // take its place on the modal stack.
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
                await Application.Current.MainPage.Navigation.PushModalAsync(new SpecialBasketView(), false);
            });
        }
    }
}
