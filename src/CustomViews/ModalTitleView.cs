/*
 * Builds a horizontal bar with an optional logo at the left and an X button at the right. The
 * button closes whichever page is on top: the top modal page if one is open, otherwise the top
 * page of the main page's navigation stack.
 */
using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Title bar of the modal pages: an optional logo and a close button that pops the modal.
    /// </summary>
    public class ModalTitleView : ContentView
    {
        public ModalTitleView() : this(null)
        {
        }

        public ModalTitleView(string logo)
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (!string.IsNullOrEmpty(logo))
                layout.Children.Add(new Image { Source = logo, HorizontalOptions = LayoutOptions.StartAndExpand });
            var close = new Button { Text = "X", HorizontalOptions = LayoutOptions.EndAndExpand };
            close.Clicked += async (sender, e) =>
            {
                // Navigation is looked up through Application.Current.MainPage when the button is
                // clicked, not through the page that hosts this view.
                var navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.Count > 0)
                    await navigation.PopModalAsync();
                else
                    await navigation.PopAsync();
            };
            layout.Children.Add(close);
            Content = layout;
        }
    }
}
