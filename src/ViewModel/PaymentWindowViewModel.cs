using System;
using System.Windows.Input;
using MvvmHelpers;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// View model for payment window view.
    /// </summary>
    public class PaymentWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// The constructor overwrites this instance with the shared detail, which may be null.
        /// </summary>
        private CustomerTokenDetails paymentDetail = new CustomerTokenDetails();

        private string webViewSource;
        /// <summary>
        /// Gets or sets the web view source.
        /// </summary>
        /// <value>The web view source.</value>
        public string WebViewSource
        {
            get
            {
                return webViewSource;
            }
            set
            {
                SetProperty(ref webViewSource, value);
            }
        }
        /// <summary>
        /// Gets or sets the customer token details
        /// </summary>
        /// <value>The payment detail.</value>
        public CustomerTokenDetails PaymentDetail
        {
            get
            { 
                return paymentDetail;
            }
            set
            {
                SetProperty(ref paymentDetail, value);
            }
        }

        /// <summary>
        /// Holds true if the payment method is added by user
        /// </summary>
        /// <value><c>true</c> if is payment available; otherwise, <c>false</c>.</value>
        private bool isPaymentAvailable;
        public bool IsPaymentAvailable
        {
            get
            { 
                return isPaymentAvailable;
            }
            set
            { 
                SetProperty(ref isPaymentAvailable, value);
            }
        }

        /// <summary>
        /// Holds true if the payment methods are not added by user
        /// </summary>
        /// <value><c>true</c> if is payment not available; otherwise, <c>false</c>.</value>
        private bool isPaymentNotAvailable;
        public bool IsPaymentNotAvailable
        {
            get
            { 
                return isPaymentNotAvailable;
            }
            set
            { 
                SetProperty(ref isPaymentNotAvailable, value);
            }
        }
        /// <summary>
        /// Holds true if the credit card is added by user
        /// </summary>
        /// <value><c>true</c> if is card; otherwise, <c>false</c>.</value>
        private bool isCard;
        public bool IsCard
        {
            get
            { 
                return isCard;
            }
            set
            { 
                SetProperty(ref isCard, value);
            }
        }
        /// <summary>
        /// Holds true if the debit card is added by the user
        /// </summary>
        /// <value><c>true</c> if is debit card; otherwise, <c>false</c>.</value>
        private bool isDebitCard;
        public bool IsDebitCard
        {
            get
            { 
                return isDebitCard;
            }
            set
            { 
                SetProperty(ref isDebitCard, value);
            }
        }
        /// <summary>
        /// Holds true if the other method is added
        /// </summary>
        /// <value><c>true</c> if is payment method; otherwise, <c>false</c>.</value>
        private bool isPaymentMethod;
        public bool IsPaymentMethod
        {
            get
            { 
                return isPaymentMethod;
            }
            set
            { 
                SetProperty(ref isPaymentMethod, value);
            }
        }

        private ICommand registerUser;
        public ICommand RegisterUser
        {
            get
            { 
                return registerUser;
            }
        }
        /// <summary>
        /// Holds the Command to CHange the Payment method
        /// </summary>
        private ICommand changePayment;
        public ICommand ChangePayment
        {
            get
            { 
                return changePayment;
            }
        }

        public PaymentWindowViewModel()
        {
            // IsBusy is set and cleared within this synchronous constructor, before either command
            // exists.
            IsBusy = true;
            ShoppingHelperServices.GetAsymmetricCiphers(false);
            PaymentDetail = DataHelperServices.Instance.PaymentDetail;
            if (PaymentDetail != null)
            {
                // Card and debit flags are true only for a non-blank brand. These constructor
                // lines assign backing fields directly, so no change notification is raised for
                // them.
                isCard = PaymentDetail.CardDetails != null && !string.IsNullOrWhiteSpace(PaymentDetail.CardDetails.Brand);
                isDebitCard = PaymentDetail.DirectDebitTokenDetails != null && !string.IsNullOrWhiteSpace(PaymentDetail.DirectDebitTokenDetails.Brand);
                // Card and debit take precedence. The generic method flag is set only when neither
                // has a brand and a method type is present.
                isPaymentMethod = !isCard && !isDebitCard && !string.IsNullOrWhiteSpace(PaymentDetail.PaymentMethodType);
                // IsPaymentAvailable and IsPaymentNotAvailable are always opposites here.
                isPaymentAvailable = isCard || isPaymentMethod || isDebitCard;
                isPaymentNotAvailable = !isPaymentAvailable;
            }
            else
            {
                // With no stored detail, every flag stays false except IsPaymentNotAvailable.
                isPaymentNotAvailable = true;
            }
            IsBusy = false;

            // The command has no CanExecute, so it can run again while an earlier call is still
            // pending.
            registerUser = new Command(async () =>
            {
                await DataHelperServices.RegisterUser();
            }
            );

            changePayment = new Command(async () =>
            {
                IsBusy = true;
                // If this await throws, the flag updates below do not run and IsBusy stays true.
                await DataHelperServices.DeactivateKCOToken();
                // Only the two availability flags change here. IsCard, IsDebitCard,
                // IsPaymentMethod and PaymentDetail keep their earlier values.
                IsPaymentAvailable = false;
                IsPaymentNotAvailable = true;
                IsBusy = false;
            }
            );
        }
    }
}
