/*
 * Declares two plain property classes, with AppDataModel holding a PreviousOrder; neither class
 * contains logic or raises change notifications.
 */
using System;
using System.Security.Cryptography;
using MvvmHelpers;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace TELVETO.Model
{
    public class AppDataModel
    {
        public string KlarnaToken { get; set; }
        public string DeviceSerial { get; set; }
        public string Phone { get; set; }
        public string UserId { get; set; }
        public string PushToken { get; set; }
        public int GDPRDeclineCount { get; set; }
        public bool IsGDPRAccepted { get; set; }
        /// <summary>
        /// Nullable dates and Gender stay null until set, which tells an unset value apart from a
        /// default one.
        /// </summary>
        public DateTime? BirthDay { get; set; }
        public DateTime? NameDay { get; set; }
        public DateTime? WeddingDay { get; set; }
        public Char? Gender { get; set; }
        public ObservableRangeCollection<UserTermModel>  UserTerms
        {
            get; set;
        }
        public PreviousOrder PreviousOrder { get; set; }
    }
    public class PreviousOrder
    {
        /// <summary>
        /// Status is a nullable bool, so it has three states: true, false or not set.
        /// </summary>
        public bool? Status { get; set; }
        /// <summary>
        /// OrderedDT is not nullable, so it reads as DateTime.MinValue when never set.
        /// </summary>
        public DateTime OrderedDT { get; set; }
        public string Location { get; set; }
        public string LocationService { get; set; }
        public decimal Amount { get; set; }
        public long? DeviceOrderId { get; set; }
    }
}
