/*
 * Carries the start and end dates that bound an activity log listing; both are marked required.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class ActivityLogListRequest : BaseRequest
    {
        [Required]
        public DateTime start_date { get; set; }
        [Required]
        public DateTime end_date { get; set; }
    }
}
