/*
 * Declares the CEFT operations. These cover approximates, fund transfer with a 3DS variant, and a
 * callback taking an id and raw payload. They also cover final status, refund requests,
 * beneficiary change, void, refund, hold, transaction listing, manual fund transfer and a second
 * transaction query. Every operation returns a BaseResponse task.
 */
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    public interface ICeftService
    {
        Task<BaseResponse> GetApproximates(CeftGetApproximatesRequest request);
        Task<BaseResponse> CEFTFundTransfer(MobileCEFTPaymentRequest request);
        Task<BaseResponse> CEFTFundTransfer3DS(MobileCEFTPaymentRequest request);
        /// <summary>
        /// Receives a long id and a raw string payload rather than a typed request.
        /// </summary>
        Task<BaseResponse> PaymentCallback3DS(long id, string payload);
        Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request);
        Task<BaseResponse> RequestRefund(CeftRequestForRefundRequest request);
        Task<BaseResponse> ChangeBeneficiary(CeftChangeBeneficiaryRequest request);

        /// <summary>
        /// VoidTransaction and RefundTransaction share CeftTransactionRefundRequest, so one request
        /// shape serves both.
        /// </summary>
        Task<BaseResponse> VoidTransaction(CeftTransactionRefundRequest request);
        Task<BaseResponse> RefundTransaction(CeftTransactionRefundRequest request);

        Task<BaseResponse> HoldTransaction(CeftHoldTransactionRequest request);

        Task<BaseResponse> GetCEFTTransactions(GetCeftTransactionsRequest request);

        /// <summary>
        /// Takes a CEFTManualFundTransferRequest, separate from the MobileCEFTPaymentRequest used
        /// by CEFTFundTransfer.
        /// </summary>
        Task<BaseResponse> MakeFundTransfer(CEFTManualFundTransferRequest request);

        /// <summary>
        /// Uses CEFTTransactionRequest, a different request type from GetCEFTTransactions.
        /// </summary>
        Task<BaseResponse> CEFTTransactions(CEFTTransactionRequest request);
    }
}
