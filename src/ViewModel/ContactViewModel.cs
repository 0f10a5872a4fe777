/*
 * Fills ContactRestaurant from the shared DataHelperServices instance: a one-item list holding the
 * selected location, or every known location when none is selected.
 */
using System.Collections.ObjectModel;
using MvvmHelpers;
using TELVETO.Model;
using TELVETO.Services;

namespace TELVETO.ViewModel
{
    public class ContactViewModel : BaseViewModel
    {
        #region Properties

        private ObservableCollection<LocationModel> contactRestaurant;

        public ObservableCollection<LocationModel> ContactRestaurant
        {
            get => contactRestaurant;
            set => SetProperty(ref contactRestaurant, value);
        }

        #endregion Properties

        #region Constructor

        public ContactViewModel()
        {
            if (DataHelperServices.Instance.SelectedLocation != null)
            {
                // A new collection is built here, so adding the selected location leaves the
                // shared location list untouched.
                ContactRestaurant = new ObservableCollection<LocationModel>();
                ContactRestaurant.Add(DataHelperServices.Instance.SelectedLocation);
            }
            else if (DataHelperServices.Instance.SelectedLocation == null)
            {
                // This assigns the same collection object, not a copy, so later changes to
                // LocationList also show up here.
                ContactRestaurant = DataHelperServices.Instance.LocationList;
            }
        }

        #endregion Constructor
    }
}
