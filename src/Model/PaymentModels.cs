using System;
using Newtonsoft.Json;
using MvvmHelpers;

namespace TELVETO.Model
{
    #region EncryptedCreditCard
    /// <summary>
    /// This class handles a encrypted form of credit card
    /// </summary>
    public class EncryptedCreditCard : ObservableObject
    {
        /// <summary>
        /// These keys are camelCase, apart from "cardholdername", while the token classes below use
        /// snake_case. Each name must match its JSON exactly.
        /// </summary>
        [JsonProperty("cardholdername")]
        public string Cardholdername { get; set; }

        /// <summary>
        /// Nothing in this class encrypts or validates these values. They are serialized as
        /// assigned.
        /// </summary>
        [JsonProperty("encCreditcardNumber")]
        public string EncCreditcardNumber { get; set; }

        /// <summary>
        /// ExpiryMonth and ExpiryYear are strings, so leading zeros such as "05" survive a round
        /// trip, and they are not range-checked here.
        /// </summary>
        [JsonProperty("expiryMonth")]
        public string ExpiryMonth { get; set; }

        [JsonProperty("expiryYear")]
        public string ExpiryYear { get; set; }

        /// <summary>
        /// Under default Json.NET settings, null properties are written out as null rather than
        /// omitted.
        /// </summary>
        [JsonProperty("encCvv")]
        public string EncCvv { get; set; }
    }
    #endregion

    #region CustomerTokenDetails
    /// <summary>
    /// This class holds the default credit card information associated with payment tokenized
    /// </summary>
    public class CustomerTokenDetails : ObservableObject
    {
        //Payment token Type
        [JsonProperty(PropertyName = "payment_method_type")]
        public string PaymentMethodType { get; set; }

        // token status
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        // Associated Card details
        [JsonProperty(PropertyName = "card")]
        public CustomerTokenCardDetails CardDetails { get; set; }

        // Direct Debit token details
        [JsonProperty(PropertyName = "direct_debit")]
        public CustomerDirectDebitTokenDetails DirectDebitTokenDetails { get; set; }
    }
    #endregion

    #region CustomerTokenCardDetails
    /// <summary>
    /// This class holds the credit card information asscociated with the token
    /// </summary>
    public class CustomerTokenCardDetails : ObservableObject
    {
        //Brand Name
        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        //Masked Card Number
        [JsonProperty(PropertyName = "masked_number")]
        public string MaskedNumber { get; set; }

        //card expiry date
        [JsonProperty(PropertyName = "expiry_date")]
        public string ExpiryDate { get; set; }
    }
    #endregion

    #region CustomerDirectDebitTokenDetails
    /// <summary>
    /// This class holds the direct debit information asscociated with the token
    /// </summary>
    public class CustomerDirectDebitTokenDetails : ObservableObject
    {
        //Brand Name
        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        //Masked Account Number
        [JsonProperty(PropertyName = "masked_number")]
        public string MaskedNumber { get; set; }
    }
    #endregion
}
