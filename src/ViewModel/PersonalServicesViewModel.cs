using System;
using System.Windows.Input;
using System.Threading.Tasks;
using MvvmHelpers;
using Newtonsoft.Json;
using TELVETO.Localization;
using TELVETO.Model;
using TELVETO.Services;
using Xamarin.Forms;
using System.Linq;

namespace TELVETO.ViewModel
{
    /// <summary>
    /// View Model for the Personal Services
    /// </summary>
    public class PersonalServiceViewModel : BaseViewModel
    {
        /// <summary>
        /// Save Data comamnd
        /// </summary>
        private ICommand _SaveCommand;

        /// <summary>
        /// Set Gender Selection
        /// </summary>
        private ICommand _SetGender;

        /// <summary>
        /// Verify the Personal Services
        /// </summary>
        private ICommand _CheckSelection;
        /// <summary>
        /// Dismiss the GDPR Dialog
        /// </summary>
        private ICommand _DismissDialog;

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        private DateTime? _DisplayWD;


        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        private DateTime? _DisplayDOB;

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        private DateTime? _DisplayND;

        /// <summary>
        /// The canbe postponed.
        /// </summary>
        private bool canbePostponed;

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public DateTime? DisplayDOB
        {
            get { return this._DisplayDOB; }
            set { SetProperty(ref _DisplayDOB, value); }
        }

        /// <summary>
        /// Gets or sets the location marketing terms.
        /// </summary>
        /// <value>The location terms.</value>
        private UserTermModel locationTerms;
        public UserTermModel LocationTerms
        {
            get { return locationTerms; }
            set { SetProperty(ref locationTerms, value); }
        }

        /// <summary>
        /// Gets or sets the demographic terms.
        /// </summary>
        /// <value>The demographic terms.</value>
        private UserTermModel demographicTerms;
        public UserTermModel DemographicTerms
        {
            get { return demographicTerms; }
            set { SetProperty(ref demographicTerms, value); }
        }

        /// <summary>
        /// Display Wedding Day
        /// </summary>
        /// <value>The display to. </value>
        public DateTime? DisplayWD
        {
            get { return this._DisplayWD; }
            set { SetProperty(ref _DisplayWD, value); }
        }

        /// <summary>
        /// Gets or sets the display to.
        /// </summary>
        /// <value>The display to. </value>
        public DateTime? DisplayND
        {
            get { return this._DisplayND; }
            set { SetProperty(ref _DisplayND, value); }
        }

        /// <summary>
        /// Field holding the StartDate
        /// </summary>
        private DateTime _StartDate;

        /// <summary>
        /// The Start Date
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate
        {
            get { return this._StartDate; }
            set
            {
                SetProperty(ref _StartDate, value);
            }
        }

        /// <summary>
        /// Field holding the EndDate
        /// </summary>
        private DateTime _EndDate;

        /// <summary>
        /// The End Date
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate
        {
            get { return this._EndDate; }
            set
            {
                SetProperty(ref _EndDate, value);
            }
        }

        /// <summary>
        /// Model for the Save command
        /// </summary>
        /// <value>The save command.</value>
        public ICommand SaveCommand
        {
            get { return this._SaveCommand; }
        }

        /// <summary>
        /// Gets the set gender.
        /// </summary>
        /// <value>The set gender.</value>
        public ICommand SetGender
        {
            get { return this._SetGender; }
        }

        /// <summary>
        /// Gets the dismiss dialog.
        /// </summary>
        /// <value>The dismiss dialog.</value>
        public ICommand DismissDialog
        {
            get { return this._DismissDialog; }
        }

        /// <summary>
        /// Gets the check selection.
        /// </summary>
        /// <value>The check selection.</value>
        public ICommand CheckSelection
        {
            get { return this._CheckSelection; }
        }

        /// <summary>
        /// Model for the PersonalServiceModel
        /// </summary>
        /// <value>The personal service data.</value>
        private PersonalServiceModel _Personal;

        /// <summary>
        /// Gets or sets the personal service data.
        /// </summary>
        /// <value>The personal service data.</value>
        public PersonalServiceModel Personal
        {
            get { return this._Personal; }
            set { SetProperty(ref _Personal, value); }
        }

        /// <summary>
        /// Object holding the list of user terms
        /// </summary>
        private ObservableRangeCollection<UserTermModel> _UserTerms = new ObservableRangeCollection<UserTermModel>();

        /// <summary>
        /// Gets or sets the user terms.
        /// </summary>
        /// <value>The user terms.</value>
        public ObservableRangeCollection<UserTermModel> UserTerms
        {
            get { return this._UserTerms; }
            set { SetProperty(ref this._UserTerms, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:TELVETO.ViewModel.PersonalServiceViewModel"/> can be post poned.
        /// </summary>
        /// <value><c>true</c> if can be post poned; otherwise, <c>false</c>.</value>
        public bool CanbePostPoned
        {
            get
            {
                return this.canbePostponed;
            }
            set
            {
                SetProperty(ref this.canbePostponed, value);
            }
        }
        /// <summary>
        /// Constructor to initialize the Personal service view model
        /// </summary>
        public PersonalServiceViewModel()
        {
            // Declines are counted across sessions. Dismiss and Cancel each add one, and Save sets
            // the count to 2, so postponing is offered only until the user has declined twice or
            // has saved once.
            if (App.AppUserData.GDPRDeclineCount < 2)
            {
                this.CanbePostPoned = true;
            }

            // Terms load off the UI thread, so the constructor returns before Personal is set.
            // Personal stays null until the fetch succeeds, which is why Save and SetGender check
            // it for null.
            Task.Run(async () =>
            {
                IsBusy = true;
                try
                {
                    await DataHelperServices.FetchTermsAgreement();
                }
                catch (Exception)
                {
                    IsBusy = false;
                    // DisplayAlert must run on the main thread. Because of the early return, a
                    // failed fetch leaves Personal null and Save does nothing.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.NoInternetTitle, AppResources.NoInternetMsg, "OK");
                    });
                    return;
                }
                Personal = DataHelperServices.Instance.PersonalServiceData;
                // The term entries are copies, so ticking boxes in the dialog leaves the stored
                // terms untouched until Save. If two terms share a TypeId, the later one wins.
                foreach (var userTerm in DataHelperServices.Instance.PersonalServiceData.UserTerms.OrderBy(o => o.TypeId))
                {
                    if (userTerm.TypeId == (int)TERM_TYPE.DEMOGRAPHIC)
                    {
                        DemographicTerms = new UserTermModel
                        {
                            Id = userTerm.Id,
                            IsAccept = userTerm.IsAccept,
                            Name = userTerm.Name,
                            TypeId = userTerm.TypeId
                        };
                    }

                    if (userTerm.TypeId == (int)TERM_TYPE.LOCATIONMARKETING)
                    {
                        LocationTerms = new UserTermModel
                        {
                            Id = userTerm.Id,
                            IsAccept = userTerm.IsAccept,
                            Name = userTerm.Name,
                            TypeId = userTerm.TypeId
                        };
                    }

                }
                DisplayDOB = App.AppUserData.BirthDay;
                DisplayND = App.AppUserData.NameDay;
                DisplayWD = App.AppUserData.WeddingDay;
                // Save maps the string codes "1", "2" and "3" back to 'M', 'F' and 'O' for
                // AppUserData.
                Personal.Gender = DataHelperServices.GetGender(App.AppUserData.Gender);
                IsBusy = false;
            });
            // The date pickers are bounded to the hundred years ending at the remote clock's
            // current time.
            EndDate = DataHelperServices.CurrentRemoteTime();
            StartDate = DataHelperServices.CurrentRemoteTime().AddYears(-100);

            _SaveCommand = new Command(async () =>
            {
                // IsNotBusy blocks a second tap while a save is running. Personal is null if the
                // terms fetch failed or has not finished yet.
                if (IsNotBusy && Personal != null)
                {
                    IsBusy = true;
                    // A fresh model replaces the shared data rather than editing Personal. Dates
                    // are cut to midnight, so 14:30 on a day is stored as 00:00 of that day. A
                    // date the user never set keeps the model's default.
                    PersonalServiceModel personalDetail = new PersonalServiceModel();
                    if (DisplayDOB.HasValue)
                        personalDetail.BirthDay = new DateTime(
                            DisplayDOB.Value.Year,
                            DisplayDOB.Value.Month,
                            DisplayDOB.Value.Day, 0, 0, 0);
                    if (DisplayND.HasValue)
                        personalDetail.NameDay = new DateTime(
                            DisplayND.Value.Year,
                            DisplayND.Value.Month,
                            DisplayND.Value.Day, 0, 0, 0);
                    if (DisplayWD.HasValue)
                        personalDetail.WeddingDay = new DateTime(
                            DisplayWD.Value.Year,
                            DisplayWD.Value.Month,
                            DisplayWD.Value.Day, 0, 0, 0);

                    // The new model must be assigned before Gender and UserTerms are set, because
                    // both are written through Instance.PersonalServiceData.
                    DataHelperServices.Instance.PersonalServiceData = personalDetail;
                    DataHelperServices.Instance.PersonalServiceData.Gender = Personal.Gender;
                    // The list always has two entries, demographic first and location second.
                    // Either entry may be null if no term of that type was loaded.
                    DataHelperServices.Instance.PersonalServiceData.UserTerms = new ObservableRangeCollection<UserTermModel>
                    {
                        DemographicTerms,
                        LocationTerms
                    };

                    // save data for user
                    App.AppUserData.BirthDay = personalDetail.BirthDay;
                    App.AppUserData.NameDay = personalDetail.NameDay;
                    App.AppUserData.WeddingDay = personalDetail.WeddingDay;
                    // A gender code other than "1", "2" or "3", including null, leaves the stored
                    // gender unchanged.
                    switch (personalDetail.Gender)
                    {
                        case "1":
                            App.AppUserData.Gender = 'M';
                            break;
                        case "2":
                            App.AppUserData.Gender = 'F';
                            break;
                        case "3":
                            App.AppUserData.Gender = 'O';
                            break;


                    }
                    App.AppUserData.UserTerms = DataHelperServices.Instance.PersonalServiceData.UserTerms;
                    // A count of 2 means the constructor will not offer postponing again.
                    App.AppUserData.GDPRDeclineCount = 2;
                    if (App.AppUserData != null)
                    {
                        // The user data is cached locally before the server update.
                        StorageHelperServices.SetLocallyCached(App.AppUserData,
                                           DataHelperServices.Instance.AppUserFileName, true);
                    }

                    await DataHelperServices.UpdateUser();

                    // Page Back
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    // IsBusy is cleared only after the modal has been popped.
                    IsBusy = false;
                }
            });

            _DismissDialog = new Command(async () =>
            {
                // This counter is shared with Cancel. Once it reaches 2, the next dialog opens
                // without the postpone option.
                App.AppUserData.GDPRDeclineCount++;
                StorageHelperServices.SetLocallyCached(App.AppUserData,DataHelperServices.Instance.AppUserFileName, true);
                await Application.Current.MainPage.Navigation.PopModalAsync();
            });

            // The command parameter is expected to be a gender code string. Any other type sets
            // Gender to null.
            _SetGender = new Command((object gender) =>
            {
                if (Personal != null)
                    Personal.Gender = gender as string;
            });

            _CheckSelection = new Command((object userTerm) =>
            {
                // A tap flips acceptance. Unticking leaves the previous AcceptedOn in place.
                var selectedtTerm = userTerm as UserTermModel;
                if (selectedtTerm == null)
                    return;
                selectedtTerm.IsAccept = !selectedtTerm.IsAccept;
                if (selectedtTerm.IsAccept)
                {
                    var acceptedOn = DataHelperServices.CurrentRemoteTime();
                    // The remote time is truncated to whole seconds, so 10:15:42.873 is stored as
                    // 10:15:42.
                    selectedtTerm.AcceptedOn = new DateTime(
                        acceptedOn.Year, 
                        acceptedOn.Month, 
                        acceptedOn.Day, 
                        acceptedOn.Hour,
                        acceptedOn.Minute,
                        acceptedOn.Second);
                }

            });
        }
        /// <summary>
        /// Cancel this instance.
        /// </summary>
        public void Cancel()
        {
            // This does the same bookkeeping as DismissDialog but does not navigate. The caller is
            // expected to close the page.
            if (IsNotBusy)
            {
                IsBusy = true;
                App.AppUserData.GDPRDeclineCount = App.AppUserData.GDPRDeclineCount + 1;
                StorageHelperServices.SetLocallyCached(App.AppUserData,DataHelperServices.Instance.AppUserFileName, true);
                IsBusy = false;
            }
        }
    }
}
