using MvvmHelpers;

namespace TELVETO.Model
{
    /// <summary>
    /// This class holds the modal message box data
    /// </summary>
    public class ModalMessageBoxModel : ObservableObject
    {
        /// <summary>
        /// Label text
        /// </summary>
        public string LabelText { get; set; }

        /// <summary>
        /// Text box value
        /// </summary>
        public string TextBoxValue { get; set; }
    }
}
