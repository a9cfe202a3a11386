/*
 * Carries the required merchant_id for a user card list lookup.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class GetUserCardListRequest : BaseRequest
    {
        [Required]
        public long merchant_id { get; set; }
    }
}
