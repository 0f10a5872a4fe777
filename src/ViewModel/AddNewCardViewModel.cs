using System.Windows.Input;
using MvvmHelpers;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// Add new card view model.
    /// </summary>
    public class AddNewCardViewModel : BaseViewModel
    {
        private string paymentiqhostedpage = string.Empty;

        private ICommand addThisCard;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddNewCardViewModel"/> class.
        /// </summary>
        public AddNewCardViewModel()
        {
            // The URI is read once from RestEndPoints.PaymentServices at construction, so later
            // changes to that source are not picked up here.
            this.PaymentIqURI = RestEndPoints.PaymentServices;
            this.addThisCard = new Command(
                () =>
                {
                });
        }

        /// <summary>
        /// Gets or sets the payment iq URI.
        /// </summary>
        /// <value>The payment iq URI.</value>
        public string PaymentIqURI
        {
            get => this.paymentiqhostedpage;
            // SetProperty raises PropertyChanged only when the value differs from the current one.
            set => this.SetProperty(ref this.paymentiqhostedpage, value);
        }

        /// <summary>
        /// Gets the add new card.
        /// </summary>
        /// <value>The add new card.</value>
        public ICommand AddNewCard
        {
            get => this.addThisCard;
        }
    }
}
