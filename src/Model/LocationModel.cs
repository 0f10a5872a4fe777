/*
 * Maps a second location shape: LocationListModel wraps a list under "Locations", and each
 * LocationModel nests Service, which moves its settings into Configuration, OperationHour and
 * PreOrderHours. Properties without JsonProperty bind by their own names. Members marked
 * JsonIgnore are skipped by the serializer and must be filled in code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmHelpers;

namespace TELVETO.Model
{
    public  class LocationListModel : ObservableObject
    {
        [JsonProperty("Locations")]
        public List<LocationModel> Locations { get; set; }
    }

    #region LocationModel
    /// <summary>
    /// Model class to hold Location details
    /// </summary>
    public class LocationModel
    {
        /// <summary>
        /// Id is long here, while EasyShopModel.LocationId is int.
        /// </summary>
        public long Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("zip")]
        public string ZipCode { get; set; }

        [JsonProperty("lat")]
        public string Latitude { get; set; }

        [JsonProperty("lon")]
        public string Longitude { get; set; }

        [JsonProperty("mail")]
        public string Email { get; set; }

        [JsonProperty("tel")]
        public string Telephone { get; set; }

        [JsonProperty("openingtime")]
        public string OpeningTimes { get; set; }

        /// <summary>
        /// IsOpen and IsLocOpen are separate flags with no JSON renaming, so each binds only to a
        /// key of its own name.
        /// </summary>
        public bool IsOpen { get; set; }

        public bool IsLocOpen { get; set; }

        public List<Service> Services { get; set; }
    }

    public class Service
    {
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public int ServiceTypeId { get; set; }

        /// <summary>
        /// Because StartOn and EndOn are ignored, they stay TimeSpan.Zero after deserialization
        /// until code sets them.
        /// </summary>
        [JsonIgnore]
        public TimeSpan StartOn { get; set; }

        [JsonIgnore]
        public TimeSpan EndOn { get; set; }

        public int PreparationTime { get; set; }

        [JsonIgnoreAttribute]
        public DateTime DeliveryTime { get; set; }

        [JsonIgnoreAttribute]
        public string SelectedZIPCode { get; set; }

        [JsonIgnoreAttribute]
        public string SelectedTable { get; set; }

        [JsonIgnoreAttribute]
        public TimeSpan DeliveryTimeSpan { get; set; }

        public bool IsOpen { get; set; }

        /// <summary>
        /// Null when the JSON has no configuration object, in which case its hours, tables and
        /// charges are unavailable.
        /// </summary>
        public Configuration Configuration { get; set; }
    }

    public class Configuration
    {
        public OperationHour OperationHours { get; set; }
        public List<string> Tables { get; set; }
        public int? ServiceCharge { get; set; }
        public int DefaultTIP { get; set; }
        public List<string> HolidaySchedule { get; set; }
        public List<string> AvailabilityZone { get; set; }
        public PreOrderHours PreOrder { get; set; }
        /// <summary>
        /// A TimeSpan here, while Service.DeliveryTime is a DateTime and PreOrderHours keeps its
        /// times as TimeSpan too.
        /// </summary>
        public TimeSpan DeliveryTime { get; set; }
    }

    public class PreOrderHours
    {
        public TimeSpan OpeningTime { get; set; }

        public TimeSpan ClosingTime { get; set; }

        public int WaitTime { get; set; }
    }

    public class OperationHour
    {
        public string Opening { get; set; }
        public string Closing { get; set; }
        public int PreparationTime { get; set; }
        /// <summary>
        /// Uses the top-level TELVETO.Model.PreparationTimeRuleSet, not the nested EasyShopModel
        /// one, so the two lists are not interchangeable.
        /// </summary>
        public List<PreparationTimeRuleSet> PreparationPlan { get; set; }
    }

    public class PreparationTimeRuleSet
    {
        public int MaxCount { get; set; }

        public int Time { get; set; }
    }

    public class OperationHoursModel
    {
        /// <summary>
        /// Every member is JsonIgnore, so serializing this class yields an empty object and
        /// deserializing leaves all values at default.
        /// </summary>
        [JsonIgnore]
        public int LocationId { get; set; }

        [JsonIgnore]
        public string Name { get; set; }

        [JsonIgnore]
        public string[] Message { get; set; }
    }
    #endregion 
}
