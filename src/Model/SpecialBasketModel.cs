/*
 * Holds a special basket's data as read from and written to JSON by Newtonsoft.Json, plus
 * display-only state. Only Title, IsActivated, Availabilities and IsAvailable raise change
 * notifications through SetProperty. The two small classes carry an availability time window and a
 * described, typed availability flag.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using System;

namespace TELVETO.Model
{
    public class SpecialBasketModel : ObservableObject
    {
        public long Id { get; set; }

        private string title;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public string Description { get; set; }

        /// <summary>
        /// Serialized under the JSON names X, Y and RuleId rather than the property names, so
        /// renaming these properties leaves the wire format unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "X")]
        public string XValue { get; set; }

        [JsonProperty(PropertyName = "Y")]
        public string YValue { get; set; }

        [JsonProperty(PropertyName = "RuleId")]
        public int RuleType { get; set; }

        private bool isActivated;
        /// <summary>
        /// JsonIgnore makes Newtonsoft neither write this nor fill it from JSON, so it and the
        /// other ignored members keep their defaults after deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsActivated
        {
            get { return isActivated; }
            set { SetProperty(ref isActivated, value); }
        }

        public int NotifyType { get; set; }
        public string Category { get; set; }
        public long? CampaignTransactionId { get; set; }

        [JsonIgnore]
        public string Availableon { get; set; }
        /// <summary>
        /// Starts as an empty collection, so it is non-null unless a setter assigns null.
        /// </summary>
        private ObservableRangeCollection<Availability> availabilities = new ObservableRangeCollection<Availability>();

        [JsonIgnore]
        public ObservableRangeCollection<Availability> Availabilities
        {
            get { return availabilities; }
            set { SetProperty(ref availabilities, value); }
        }

        private bool isAvailable;

        [JsonIgnore]
        public bool IsAvailable
        {
            get { return isAvailable; }
            set { SetProperty(ref isAvailable, value); }
        }

        [JsonIgnore]
        public AvaiblityType AvaiblityType { get; set; }
    }

    public class AvailabilityDateTime
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public class AvailabilityDiscription
    {
        public bool IsActive { get; set; }
        public string Description { get; set; }
        public AvaiblityType AvaiblityType { get; set; }
    }
}
