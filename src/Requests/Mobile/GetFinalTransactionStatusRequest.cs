/*
 * Names by TransactionId the transaction whose final status is requested.
 */
using ApplicationCore.Common;

namespace WelreRix.Requests.Mobile
{
    public class GetFinalTransactionStatusRequest:BaseRequest
    {
        public long TransactionId { get; set; }
        
    }
}
