namespace TELVETO.CustomViews
{
    /// <summary>
    /// Title bar of the menu's pages: a back button.
    /// </summary>
    public class SecondaryNavigationTitleView : NavigationTitleView
    {
    }
}
