using System;
using MvvmHelpers;

namespace TELVETO.Model
{
    /// <summary>
    /// This class is a service model which stores and send personal details for Putting request to service
    /// </summary>
    public class PersonalServiceModel : ObservableObject
    {
        #region Fields
        private string _Gender;
        private ObservableRangeCollection<UserTermModel>  _UserTerms;
        #endregion

        #region Properties

        /// <summary>
        /// Gender for Name suggestions
        /// </summary>
        public string Gender
        {
            get
            {
                return _Gender;
            }
            // This setter raises PropertyChanged on every assignment, even when the value is
            // unchanged, unlike SetProperty in the other models.
            set
            {
                _Gender = value;
                // The literal must match the property name, so renaming Gender without updating it
                // silently breaks bindings.
                OnPropertyChanged("Gender");
            }
        }

        /// <summary>
        /// Birthday date time
        /// </summary>
        public DateTime? BirthDay { get; set; }

        /// <summary>
        /// Name day date time
        /// </summary>
        public DateTime? NameDay { get; set; }

        /// <summary>
        /// Wedding day date time
        /// </summary>
        public DateTime? WeddingDay { get; set; }

        /// <summary>
        /// User terms
        /// </summary>
        public ObservableRangeCollection<UserTermModel>  UserTerms
        {
            get
            {
                return _UserTerms;
            }
            set
            {
                // Replacing the collection notifies, but adding to or removing from the existing
                // collection raises only the collection's own events, not this property's.
                _UserTerms = value;
                OnPropertyChanged("UserTerms");
            }
        }
        #endregion
    }
    #region UserTerms
    /// <summary>
    /// This class hold the user terms for personal information
    /// </summary>
    public class UserTermModel : ObservableObject
    {
        #region Fields
        private int _Id;
        private int _TypeId;
        private bool _IsAccept;
        private string _Name;
        private DateTime? _AcceptedOn;
        #endregion

        #region Properties

        /// <summary>
        /// Id of the user term condition
        /// </summary>
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
                // OnPropertyChanged() with no argument takes the calling member's name, so this
                // raises for "Id" and follows renames.
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Name of the user term condition
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether user has accepted or not
        /// </summary>
        public bool IsAccept
        {
            get
            {
                return _IsAccept;
            }
            set
            {
                _IsAccept = value;
                // This string literal, and "TypeId" below, must be kept in step with the property
                // names.
                OnPropertyChanged("IsAccept");
            }
        }

        /// <summary>
        /// Type of condition
        /// </summary>
        public int TypeId
        {
            get
            {
                return _TypeId;
            }
            set
            {
                _TypeId = value;
                OnPropertyChanged("TypeId");
            }
        }

        /// <summary>
        /// Accepted term date of the user
        /// </summary>
        public DateTime? AcceptedOn
        {
            get
            {
                return _AcceptedOn;
            }
            set
            {
                _AcceptedOn = value;
                OnPropertyChanged();
            }
        }
        #endregion 
    }
    #endregion
}
