using Xamarin.Forms;

namespace TELVETO.CustomViews
{
    /// <summary>
    /// Title bar of the ordering pages: a back button (the pages hide the navigation bar's own).
    /// </summary>
    public class NavigationTitleView : ContentView
    {
        public NavigationTitleView()
        {
            var back = new Button { Text = "<", HorizontalOptions = LayoutOptions.Start };
            back.Clicked += async (sender, e) => await Application.Current.MainPage.Navigation.PopAsync();
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { back } };
        }
    }
}
