/*
 * Carries the from and to dates for an activity report, both marked required, and an optional
 * Username.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class ActivityReportRequest : BaseRequest
    {
        [Required]
        public DateTime from { get; set; }
        [Required]
        public DateTime to { get; set; }
        public string Username { get; set; }
    }
}
