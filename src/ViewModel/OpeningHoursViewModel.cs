/*
 * Builds the opening-hours list for display, turning each location's semicolon-separated
 * OpeningTimes string into an array of lines. With a location selected, only that location is
 * listed; otherwise every location that has opening times is included.
 */
using System.Collections.ObjectModel;
using MvvmHelpers;
using TELVETO.Model;
using TELVETO.Services;

namespace TELVETO.ViewModel
{
    public class OpeningHoursViewModel : BaseViewModel
    {
        #region Private Properties

        private ObservableCollection<OperationHoursModel> openingtimingsModel;

        #endregion Private Properties

        #region Public Properties

        public ObservableCollection<OperationHoursModel> Openingtimings
        {
            get => openingtimingsModel;
            set => SetProperty(ref openingtimingsModel, value);
        }

        #endregion Public Properties

        #region Constructor/Destructor

        public OpeningHoursViewModel()
        {
            // Created up front so the view always binds to a collection, even when nothing is
            // added below.
            Openingtimings = new ObservableCollection<OperationHoursModel>();

            // If a location is selected but its OpeningTimes is null, neither branch runs and the
            // list stays empty instead of falling back to all locations.
            if (DataHelperServices.Instance.SelectedLocation != null && DataHelperServices.Instance.SelectedLocation.OpeningTimes != null)
            {
                // Split(';') keeps every segment, so "Mon 9-17;Tue 9-17" gives two lines, and a
                // trailing semicolon adds an empty third one.
                Openingtimings.Add(new OperationHoursModel()
                {
                    Name = DataHelperServices.Instance.SelectedLocation.Name,
                    Message = DataHelperServices.Instance.SelectedLocation.OpeningTimes.Split(';'),
                });
            }
            else if (DataHelperServices.Instance.SelectedLocation == null)
            {
                foreach (LocationModel item in DataHelperServices.Instance.LocationList)
                {
                    // Locations without opening times are skipped rather than listed with no
                    // lines.
                    if (item.OpeningTimes != null)
                    {
                        Openingtimings.Add(new OperationHoursModel()
                        {
                            Name = item.Name,
                            Message = item.OpeningTimes?.Split(';'),
                        });
                    }
                }
            }
        }

        #endregion Constructor/Destructor
    }
}
