/*
 * Carries a Thyaga order: amount, message, product and theme ids, sender and receiver names,
 * recipient mobile number, an optional email, send timing, delivery flags, and the paying card's
 * details. Every field except email and Cvv is marked required.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class ThyagaPlaceOrderRequest : BaseRequest
    {
        [Required]
        public double amount { get; set; }
        [Required]
        public string message { get; set; }
        [Required]
        public string mobileNumber { get; set; }
        public string email { get; set; }
        [Required]
        public int productId { get; set; }
        [Required]
        public string receiverName { get; set; }
        /// <summary>
        /// sendAt is required whatever sendLater holds; no attribute ties the two together.
        /// </summary>
        [Required]
        public DateTime sendAt { get; set; }
        [Required]
        public bool sendLater { get; set; }
        [Required]
        public string senderName { get; set; }
        [Required]
        public int themeId { get; set; }
        /// <summary>
        /// Required never rejects a bool, so viaEmail and viaSms are simply false when omitted.
        /// </summary>
        [Required]
        public bool viaEmail { get; set; }
        [Required]
        public bool viaSms { get; set; }

        [Required]
        public string cardId { get; set; }
        [Required]
        public string cardBrand { get; set; }
        [Required]
        public string currencyCode { get; set; }
        [Required]
        public string providerBankCode { get; set; }
        public string Cvv { get; set; }
    }
}
