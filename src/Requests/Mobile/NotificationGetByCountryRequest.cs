/*
 * Carries a range and date, both required, for notifications by country; no country field is sent
 * in this request.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class NotificationGetByCountryRequest:BaseRequest
    {
        [Required]
        public int range { get; set; }
        [Required]
        public DateTime date { get; set; }
    }
}
