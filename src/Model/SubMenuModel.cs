/*
 * Describes a submenu: a header plus navigation entries, each naming a menu item, target page,
 * parameter and visibility.
 */
using MvvmHelpers;
using System.Collections.ObjectModel;

namespace TELVETO.Model
{
    public class SubMenuModel : ObservableObject
    {
        public string MenuHeader { get; set; }
        /// <summary>
        /// A public field, not a property, starting as an empty collection.
        /// </summary>
        public ObservableCollection<PageNavigation> NavigationDict = new ObservableCollection<PageNavigation>();
    }

    public class PageNavigation : ObservableObject
    {
        public string MenuName { get; set; }
        public string TargetPage { get; set; }
        public string TargetParameter { get; set; }
        public bool IsVisible { get; set; }
    }
}
