namespace TELVETO.ViewModel
{
    using MvvmHelpers;

    /// <summary>
    /// Bambora payments view model.
    /// </summary>
    public class BamboraPaymentsViewModel : BaseViewModel
    {
        private bool isInternetConnected;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:TELVETO.ViewModel.BamboraPaymentsViewModel"/> class.
        /// </summary>
        public BamboraPaymentsViewModel()
        {
            // The field already defaults to false, so this assignment raises no PropertyChanged
            // event.
            this.IsInternetConnected = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BamboraPaymentsViewModel"/> is internet connected.
        /// </summary>
        /// <value><c>true</c> if is internet connected; otherwise, <c>false</c>.</value>
        public bool IsInternetConnected
        {
            get => this.isInternetConnected;
            // Bindings are notified only on an actual change between connected and disconnected.
            set => this.SetProperty(ref this.isInternetConnected, value);
        }
    }
}
