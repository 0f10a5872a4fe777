/*
 * Maps a payment panel's JSON: a "methods" array of Method, each holding an "accounts" array of
 * Account. A missing array key leaves that array null, so callers must check it before indexing.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using System;

namespace TELVETO.Model
{
    public class PaymentPanelModel : ObservableObject
    {
        [JsonProperty("methods")]
        public Method[] Methods { get; set; }
    }

    public class Method
    {
        [JsonProperty("txType")]
        public string TxType { get; set; }

        /// <summary>
        /// AccountSettings, Limit and Service are typed object, so Newtonsoft stores whatever token
        /// arrives: a primitive, or a JObject or JArray for nested JSON.
        /// </summary>
        [JsonProperty("accountSettings")]
        public object AccountSettings { get; set; }

        [JsonProperty("accounts")]
        public Account[] Accounts { get; set; }

        [JsonProperty("limit")]
        public object Limit { get; set; }

        [JsonProperty("providerType")]
        public string ProviderType { get; set; }

        /// <summary>
        /// This Service is an untyped JSON value and is not either Service class in TELVETO.Model.
        /// </summary>
        [JsonProperty("service")]
        public object Service { get; set; }
    }

    public class Account
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("maskedAccount")]
        public string MaskedAccount { get; set; }

        [JsonProperty("lastUsed")]
        public string LastUsed { get; set; }

        [JsonProperty("lastSuccess")]
        public string LastSuccess { get; set; }

        /// <summary>
        /// Visible, Expired and StoredInVaultIQ default to false when their keys are missing.
        /// </summary>
        [JsonProperty("visible")]
        public bool Visible { get; set; }

        [JsonProperty("description")]
        public object Description { get; set; }

        [JsonProperty("expired")]
        public bool Expired { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        [JsonProperty("cardHolder")]
        public string CardHolder { get; set; }

        /// <summary>
        /// StartDate is object while ExpiryDate is string, and neither is parsed into a date here.
        /// </summary>
        [JsonProperty("startDate")]
        public object StartDate { get; set; }

        [JsonProperty("expiryDate")]
        public string ExpiryDate { get; set; }

        [JsonProperty("storedInVaultIQ")]
        public bool StoredInVaultIQ { get; set; }
    }
}
