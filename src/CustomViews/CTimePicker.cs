using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Time picker opened from a button (Focus).
    /// </summary>
    public class CTimePicker : TimePicker
    {
    }
}
