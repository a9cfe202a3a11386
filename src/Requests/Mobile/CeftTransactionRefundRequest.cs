/*
 * Carries only a transaction id, and here that id has no Required attribute.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Mobile
{
    public class CeftTransactionRefundRequest : BaseRequest
    {
        public long TransactionID { get; set; }
    }
}
