using MvvmHelpers;
using TELVETO.Services;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// View model of the external pages: terms and conditions ("3") and privacy policy ("4").
    /// </summary>
    public class ExternalPagesViewModel : BaseViewModel
    {
        private string webViewSource;

        /// <summary>
        /// Address of the page shown in the web view.
        /// </summary>
        public string WebViewSource
        {
            get { return webViewSource; }
            set { SetProperty(ref webViewSource, value); }
        }

        /// <summary>
        /// "3" opens the terms page and "4" opens the privacy page, both under Host. Any other
        /// value leaves WebViewSource null.
        /// </summary>
        public ExternalPagesViewModel(string targetparameter)
        {
            switch (targetparameter)
            {
                case "3":
                    WebViewSource = $"{DataHelperServices.Instance.Host}/Pages/terms";
                    break;
                case "4":
                    WebViewSource = $"{DataHelperServices.Instance.Host}/Pages/privacy";
                    break;
            }
        }
    }
}
