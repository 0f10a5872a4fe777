/*
 * Backs the delivery time screen for waiter service, where the user picks a time of day and
 * chooses between today and tomorrow. The constructor reads the selected service from the shared
 * DataHelperServices instance, sets a default time and day when none was chosen, and builds the
 * opening-hours text. DaySelection switches IsToday. ProceedToCart turns the day flag and the
 * picked time into the service's DeliveryTime, runs the same timing and holiday checks as the
 * delivery date screen, and opens the product catalog when a WaiterService choice is valid.
 */
using MvvmHelpers;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TELVETO.ViewModel
{
    public class ServicesDeliveryTimeViewModel: BaseViewModel
    {
        Service service = new Service();

        private bool isNotValidTime;
        private ICommand proceedToCart;
        private ICommand daySelection;
        private bool isToday;
        private string serviceavailable;

        public bool IsNotValidTime
        {
            get { return isNotValidTime; }
            set { this.SetProperty(ref isNotValidTime, value); }
        }

        public Service SelectedService
        {
            get { return service; }
            set { this.SetProperty(ref service, value); }
        }

        public bool IsToday
        {
            get { return isToday; }
            set
            {
                this.SetProperty(ref isToday, value);
            }
        }

        public string ServiceAvailable
        {
            get { return serviceavailable; }
            set { this.SetProperty(ref serviceavailable, value); }
        }

        public ICommand ProceedToCart
        {
            get
            {
                return proceedToCart;
            }
        }

        public ICommand DaySelection
        {
            get
            {
                return daySelection;
            }
        }

        public ServicesDeliveryTimeViewModel()
        {
            SelectedService = DataHelperServices.Instance.SelectedService;

            if (SelectedService.DeliveryTime == DateTime.MinValue)
            {
                // The default is the same as on the delivery date screen: now plus preparation
                // time, but no earlier than opening plus preparation time.
                SelectedService.DeliveryTimeSpan = DataHelperServices.CurrentRemoteTime().AddMinutes(SelectedService.PreparationTime).TimeOfDay < SelectedService.StartOn ? SelectedService.StartOn.Add(new TimeSpan(0, SelectedService.PreparationTime, 0)) :
                (DataHelperServices.CurrentRemoteTime().AddMinutes(SelectedService.PreparationTime)).TimeOfDay;

                IsToday = true;
            }
            else
            {
                // Only the day of the month is compared, so a delivery on the 5th of any month
                // counts as today when the remote date is also the 5th.
                IsToday = SelectedService.DeliveryTime.Day == DataHelperServices.CurrentRemoteTime().Day;
            }

            ServiceAvailable = string.Format(AppResources.Text_servicetime_serviceavailability, SelectedService.StartOn.Hours.ToString("D2"), SelectedService.StartOn.Minutes.ToString("D2"), SelectedService.EndOn.Hours.ToString("D2"), SelectedService.EndOn.Minutes.ToString("D2"));

            proceedToCart = new Command(async () =>
            {
                try
                {
                    // The checks below read s.DeliveryTime. They see the new time only because the
                    // shared instance hands back this same object after it is stored.
                    var s = service;

                    DataHelperServices.Instance.SelectedService = s;
                    // When IsToday is true the remote date is used, otherwise the next day's date.
                    // The time of day comes from DeliveryTimeSpan, with seconds set to zero.
                    var deliveryTime = IsToday ? DataHelperServices.CurrentRemoteTime() : DataHelperServices.CurrentRemoteTime().AddDays(1);
                    DataHelperServices.Instance.SelectedService.DeliveryTime = new DateTime(deliveryTime.Year, deliveryTime.Month, deliveryTime.Day, s.DeliveryTimeSpan.Hours, s.DeliveryTimeSpan.Minutes, 0);

                    var currentTime = DataHelperServices.CurrentRemoteTime();
                    // The delivery must be no earlier than now, cut to the minute, plus
                    // preparation time. At 21:10 with 30 minutes, 21:30 today fails, while 21:45
                    // passes if it is within opening hours.
                    var minimumDeliveryDateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 0).AddMinutes(DataHelperServices.Instance.SelectedService.PreparationTime);
                    var minimumSelectionDateTime = new DateTime(s.DeliveryTime.Year, s.DeliveryTime.Month, s.DeliveryTime.Day, s.StartOn.Hours, s.StartOn.Minutes, 0).AddMinutes(s.PreparationTime);

                    bool timingValidityFailed = s.DeliveryTime.TimeOfDay < s.StartOn || s.DeliveryTime.TimeOfDay > s.EndOn;
                    bool startTimingValidityFailed = s.DeliveryTime.TimeOfDay < minimumSelectionDateTime.TimeOfDay;
                    bool deliveryTimeValidityFailed = s.DeliveryTime < minimumDeliveryDateTime;

                    // A null holiday schedule means no holidays; otherwise the date is matched in
                    // yyyyMMdd form.
                    bool isHoliday = s.Configuration.HolidaySchedule == null ? false : s.Configuration.HolidaySchedule.Contains(s.DeliveryTime.ToString("yyyyMMdd"));

                    // A failure only sets IsNotValidTime, and nothing in this class sets it back
                    // to false.
                    if (timingValidityFailed || startTimingValidityFailed || deliveryTimeValidityFailed || isHoliday)
                    {
                        IsNotValidTime = true;
                    }
                    else
                    {
                        // Only WaiterService navigates on. The empty catch absorbs any error from
                        // the checks or from the push.
                        if(s.ServiceTypeId == (int)OrderingStoreServices.ServiceType.WaiterService)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ProductCatalog());
                        }
                    }
                }
                catch(Exception)
                {
                }
            });

            this.daySelection = new Command((dayVal) =>
            {
                // A value of 1, given either as a number or as text, means today. Any other value
                // means tomorrow, including null, which converts to 0.
                this.IsToday = Convert.ToInt32(dayVal) == 1;
            });
        }
    }
}
