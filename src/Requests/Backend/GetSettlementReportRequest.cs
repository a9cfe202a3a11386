/*
 * Holds the settlement report date; Required cannot reject an unset Date, which stays
 * DateTime.MinValue.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
    public class GetSettlementReportRequest : BaseRequest
    {
        [Required]
        public DateTime Date { get; set; }
    }
}
