/*
 * Carries a range and date for a news fetch; both are marked required, though Required cannot
 * reject either value type.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class NewsGetRequest:BaseRequest
    {
        [Required]
        public int range { get; set; }

        [Required]
        public DateTime date { get; set; }
    }
}
