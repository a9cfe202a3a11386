/*
 * Dashboard transaction query input; Required cannot catch an omitted range, fromDate or toDate,
 * since none of these types can be null.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{

    public class DashboardGetTransactionRequest : BaseRequest
    {
        [Required ]
        public int range { get; set; }
        [Required ]
        public DateTime  fromDate { get; set; }
        [Required ]
        public DateTime toDate { get; set; }


    }
}
