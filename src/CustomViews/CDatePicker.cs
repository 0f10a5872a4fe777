using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Date picker opened from a button (Focus).
    /// </summary>
    public class CDatePicker : DatePicker
    {
    }
}
