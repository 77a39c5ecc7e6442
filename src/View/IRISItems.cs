/*
 * Gives Newtonsoft.Json the shapes to map a response onto: one outer record with reference,
 * transaction, status and retailer fields, plus a list of Offer entries. These classes only hold
 * data and send or check nothing.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
namespace dorsario._1.View
{
    public class IRISItems
    {
        [Newtonsoft.Json.JsonProperty("RefNum")]
        public string RefNum { get; set; }

        [Newtonsoft.Json.JsonProperty("TransactionID")]
        public string TransactionID { get; set; }

        /// <summary>
        /// Json.NET must read this as a whole number, and non-numeric text makes deserialization
        /// throw.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("StatusCode")]
        public int StatusCode { get; set; }

        [Newtonsoft.Json.JsonProperty("StatusMessage")]
        public string StatusMessage { get; set; }

        [Newtonsoft.Json.JsonProperty("RetailerNumber")]
        public string RetailerNumber { get; set; }

        /// <summary>
        /// Stays null when the JSON omits Offers or sends null, while an empty array gives an empty
        /// list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Offers")]
        public List<Offer> Offers { get; set; }
    }
    public class Offer
    {
        [Newtonsoft.Json.JsonProperty("OfferName")]
        public string OfferName { get; set; }

        [Newtonsoft.Json.JsonProperty("Priority")]
        public string Priority { get; set; }

        [Newtonsoft.Json.JsonProperty("OfferID")]
        public string OfferID { get; set; }

        [Newtonsoft.Json.JsonProperty("CampaignName")]
        public string CampaignName { get; set; }

        /// <summary>
        /// Kept as text, so the sent value survives unparsed, unlike Commission below.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Amount")]
        public string Amount { get; set; }

        /// <summary>
        /// A numeric string such as "2.5" becomes 2.5, and non-numeric text makes deserialization
        /// throw.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Commission")]
        public double Commission { get; set; }

        [Newtonsoft.Json.JsonProperty("RetailerMessage")]
        public string RetailerMessage { get; set; }
        [Newtonsoft.Json.JsonProperty("SubscriberMessage")]
        public string SubscriberMessage { get; set; }
        [Newtonsoft.Json.JsonProperty("SelectorID")]
        public string SelectorID { get; set; }

        [Newtonsoft.Json.JsonProperty("Service")]
        public string Service { get; set; }

        [Newtonsoft.Json.JsonProperty("PackageName")]
        public string PackageName { get; set; }
    }
}
