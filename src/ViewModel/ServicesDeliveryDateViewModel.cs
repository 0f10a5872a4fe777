/*
 * Backs the delivery date and time screen for a delivery service, starting from the service stored
 * earlier on the shared DataHelperServices instance. If no time has been chosen yet, it fills in a
 * default delivery time of day, then builds the opening-hours text and the lead-time text.
 * ProceedToCart merges the picked time into the service's delivery date and writes the service
 * back to the shared instance. It then checks the time against opening hours, preparation time,
 * the current remote time and the holiday list. A failed check raises IsNotValidTime, a refresh
 * message from the ServiceDeliveryDate page clears it, and a valid NormalService choice opens the
 * product catalog.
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
    public class ServicesDeliveryDateViewModel: BaseViewModel
    {
        Service service = new Service();
        private ICommand proceedToCart;
        private bool isNotValidTime;
        private string serviceavailable;
        private string serviceDescription;
        private string serviceTimeInvalid;

        public Service SelectedService
        {
            get { return service; }
            set { this.SetProperty(ref service, value); }
        }

        public bool IsNotValidTime
        {
            get { return isNotValidTime; }
            set { this.SetProperty(ref isNotValidTime, value); }
        }

        public string ServiceAvailable
        {
            get { return serviceavailable; }
            set { this.SetProperty(ref serviceavailable, value); }
        }

        public string ServiceDescription
        {
            get { return serviceDescription; }
            set { this.SetProperty(ref serviceDescription, value); }
        }

        public string ServiceTimeInvalid
        {
            get { return serviceTimeInvalid; }
            set { this.SetProperty(ref serviceTimeInvalid, value); }
        }

        public ICommand ProceedToCart
        {
            get
            {
                return proceedToCart;
            }
        }

        public ServicesDeliveryDateViewModel()
        {
            // After a failed check, the flag and its message stay set until this refresh message
            // arrives, because the command never sets IsNotValidTime back to false.
            MessagingCenter.Subscribe<ServiceDeliveryDate>(this, "RequestingServicesDeliveryDateRefresh", (sender) =>
             {
                 IsNotValidTime = false;
                 ServiceTimeInvalid = string.Empty;
             });

            SelectedService = DataHelperServices.Instance.SelectedService;

            // DeliveryTime is reset to MinValue when a service is selected, so MinValue here means
            // no time has been chosen yet.
            if (SelectedService.DeliveryTime == DateTime.MinValue)
            {
                var futureTime = DataHelperServices.CurrentRemoteTime().AddMinutes(SelectedService.PreparationTime);

                // The default is now plus preparation time, but no earlier than opening plus
                // preparation time. With StartOn 09:00 and 30 minutes, a remote time of 08:00
                // gives 09:30 and 10:00 gives 10:30. Only the time of day is compared, so 23:50
                // plus 30 minutes becomes 00:20, which is before StartOn and also gives 09:30.
                SelectedService.DeliveryTimeSpan = futureTime.TimeOfDay < SelectedService.StartOn ? SelectedService.StartOn.Add(new TimeSpan(0, SelectedService.PreparationTime, 0)) :
                (DataHelperServices.CurrentRemoteTime().AddMinutes(SelectedService.PreparationTime)).TimeOfDay;
            }

            // Hours and minutes are each padded to two digits, so a 9:05 opening is passed as "09"
            // and "05".
            ServiceAvailable = string.Format(AppResources.Text_servicetime_serviceavailability, SelectedService.StartOn.Hours.ToString("D2"), SelectedService.StartOn.Minutes.ToString("D2"), SelectedService.EndOn.Hours.ToString("D2"), SelectedService.EndOn.Minutes.ToString("D2"));

            var serviceDescriptionTxt = string.Empty;
            var timeSpan = SelectedService.Configuration.DeliveryTime;
            // The wording follows the configured lead time: 0:45 gives the minutes text with 45,
            // 2:00 gives the hours text with 2, and 1:30 gives the hours-and-minutes text with 1
            // and 30.
            if (timeSpan.Hours < 1)
            {
                serviceDescriptionTxt = string.Format(AppResources.MinutesText, timeSpan.Minutes);
            }
            else if (timeSpan.Hours >= 1 && timeSpan.Minutes == 0)
            {
                serviceDescriptionTxt = string.Format(AppResources.Hours, timeSpan.Hours);
            }
            else
            {
                serviceDescriptionTxt = string.Format(AppResources.HoursMinutes, timeSpan.Hours, timeSpan.Minutes);
            }

            ServiceDescription = string.Format(AppResources.Text_servicedate_screendescription, serviceDescriptionTxt);

            // The command parameter must be the Service to check. Otherwise s is null, and the
            // resulting exception ends in the empty catch with nothing changed on screen.
            proceedToCart = new Command((service) =>
            {
                try
                {
                    var s = service as Service;

                    // The date already on the service is kept, and its time is replaced by the
                    // picked hour and minute with seconds set to zero.
                    s.DeliveryTime = new DateTime(s.DeliveryTime.Year, s.DeliveryTime.Month, s.DeliveryTime.Day, s.DeliveryTimeSpan.Hours, s.DeliveryTimeSpan.Minutes, 0);

                    // The earliest allowed time that day is opening plus preparation time. With
                    // StartOn 09:00 and 30 minutes this is 09:30, so a 09:15 delivery passes the
                    // opening-hours check but fails this one.
                    var minimumStartTime = new DateTime(s.DeliveryTime.Year, s.DeliveryTime.Month, s.DeliveryTime.Day, s.StartOn.Hours, s.StartOn.Minutes, 0).AddMinutes(s.PreparationTime);

                    // The service is written back before validation, so the shared instance holds
                    // the picked time even when the checks fail.
                    DataHelperServices.Instance.SelectedService = s;

                    var currentTime = DataHelperServices.CurrentRemoteTime();
                    // The remote time is cut to the minute before preparation time is added. For
                    // example, 14:07:45 plus 30 minutes gives 14:37, so a 14:30 delivery on that
                    // day fails.
                    var minimumDeliveryDateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 0).AddMinutes(DataHelperServices.Instance.SelectedService.PreparationTime);

                    bool timingValidityFailed = s.DeliveryTime.TimeOfDay < s.StartOn || s.DeliveryTime.TimeOfDay > s.EndOn;
                    bool startTimingValidityFailed = s.DeliveryTime.TimeOfDay < minimumStartTime.TimeOfDay;
                    bool deliveryTimeValidityFailed = s.DeliveryTime < minimumDeliveryDateTime;
                    // Holidays are matched against the date in yyyyMMdd form, and a null schedule
                    // means no day is a holiday.
                    bool isHoliday = s.Configuration.HolidaySchedule == null ? false : s.Configuration.HolidaySchedule.Contains(s.DeliveryTime.ToString("yyyyMMdd"));

                    // Only the holiday failure gets its own message; the other failures leave the
                    // text empty and rely on IsNotValidTime alone.
                    ServiceTimeInvalid = isHoliday ? AppResources.Text_Holiday : string.Empty;
                    if (timingValidityFailed || startTimingValidityFailed || deliveryTimeValidityFailed || isHoliday)
                    {
                        IsNotValidTime = true;
                    }
                    else
                    {
                        //update next page
                        if (s.ServiceTypeId == (int)OrderingStoreServices.ServiceType.NormalService)
                        {
                            // Only NormalService moves on from here, and the push is not awaited.
                            Application.Current.MainPage.Navigation.PushAsync(new ProductCatalog());
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
