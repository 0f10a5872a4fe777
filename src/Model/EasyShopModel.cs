/*
 * Maps a shop location's JSON through Newtonsoft, with JsonProperty binding lowercase keys such as
 * "zip", "lat" and "isopened" to the properties. Service and PreparationTimeRuleSet are nested
 * types, EasyShopModel.Service and EasyShopModel.PreparationTimeRuleSet, distinct from the
 * same-named top-level classes in TELVETO.Model. Members marked JsonIgnore, such as IsSelected,
 * DeliveryTime, SelectedZIPCode, SelectedTable and DeliveryTimeSpan, are neither read nor written
 * by the serializer and hold client-side choices. A key missing from the JSON leaves the property
 * at its default: null for lists and strings, 0 or false otherwise.
 */
using System;
using System.Collections.Generic;
using MvvmHelpers;
using Newtonsoft.Json;

namespace TELVETO.Model
{
    public class EasyShopModel : ObservableObject
    {
        [JsonProperty("id")]
        public int LocationId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("zip")]
        public string ZipCode { get; set; }

        [JsonProperty("lat")]
        public string Latitude { get; set; }

        [JsonProperty("long")]
        public string Longitude { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Telephone { get; set; }

        [JsonProperty("isopened")]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Stays null if the "services" key is absent, so callers must check it before iterating.
        /// </summary>
        [JsonProperty("services")]
        public ObservableRangeCollection<Service> Services { get; set; }

        #region Service

        /// <summary>
        /// Service
        /// </summary>
        public class Service : ObservableObject
        {
            /// <summary>
            /// Backing field for IsSelected, which notifies through SetProperty and is excluded
            /// from JSON like this field.
            /// </summary>
            [JsonIgnoreAttribute]
            bool isSelectedService;

            [JsonProperty("id")]
            public int ServiceId { get; set; }

            [JsonProperty("displayname")]
            public string DisplayName { get; set; }

            [JsonProperty("servicetypeid")]
            public int ServiceTypeId { get; set; }

            /// <summary>
            /// The "starts" and "ends" values must convert to TimeSpan, for example "09:30:00", or
            /// deserialization fails.
            /// </summary>
            [JsonProperty("starts")]
            public TimeSpan StartOn {get;set;}

            [JsonProperty("ends")]
            public TimeSpan EndOn {get;set;}

            [JsonProperty("preparationtime")]
            public int PreparationTime { get; set; }

            [JsonIgnoreAttribute]
            public bool IsSelected
            {
                get => isSelectedService;
                set => SetProperty(ref isSelectedService, value);
            }

            [JsonIgnoreAttribute]
            public DateTime DeliveryTime {get;set;}

            [JsonIgnoreAttribute]
            public string SelectedZIPCode { get; set; }

            [JsonIgnoreAttribute]
            public string SelectedTable { get; set; }

            [JsonIgnoreAttribute]
            public TimeSpan DeliveryTimeSpan { get; set; }

            [JsonProperty("holidays")]
            public List<string> HolidaySchedule { get; set; }

            /// <summary>
            /// Zones are ints here but strings in Configuration.AvailabilityZone, so values from
            /// the two models are not directly comparable.
            /// </summary>
            [JsonProperty("availablezone")]
            public List<int> AvailabilityZone { get; set; }

            [JsonProperty("tables")]
            public List<string> Tables { get; set; }

            [JsonProperty("preparationplan")]
            public List<PreparationTimeRuleSet> PreparationPlan { get; set; }

            [JsonProperty("isopen")]
            public bool IsOpen { get; set; }

            /// <summary>
            /// A null or missing "charges" gives null, unlike DefaultTIP, which falls back to 0
            /// when "defaulttip" is missing.
            /// </summary>
            [JsonProperty("charges")]
            public int? ServiceCharge { get; set; }

            [JsonProperty("defaulttip")]
            public int DefaultTIP { get; set; }
        }
        #endregion

        #region PreparationTimeRuleSet
        /// <summary>
        /// Pairs of "maxcount" and "time"; nothing shown here selects among the entries of a
        /// PreparationPlan.
        /// </summary>
        public class PreparationTimeRuleSet : ObservableObject
        {
            [JsonProperty("maxcount")]
            public int MaxCount { get; set; }

            [JsonProperty("time")]
            public int Time { get; set; }
        }
        #endregion
    }
}
