/*
 * Declares the biller operations: categories, billers, wallet balance, account validation,
 * approximates and payment. It also covers final status, saved-biller maintenance and the
 * transaction history. BillPayment and BillPayment3DS share MobileBillPaymentRequest, and
 * PaymentCallback3DS is the only member that takes raw arguments. Every operation returns a
 * BaseResponse task.
 */
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    public interface IBillerService
    {
        Task<BaseResponse> GetBillCategories(BaseRequest request);
        Task<BaseResponse> GetBillers(MobileGetBillersRequest request);
        Task<BaseResponse> GetWalletBalance(BaseRequest request);
        Task<BaseResponse> ValidateAccount(MobileBillerAccountValidateRequest request);
        Task<BaseResponse> GetApproximates(BillerGetApproximatesRequest request);
        Task<BaseResponse> BillPayment(MobileBillPaymentRequest request);
        /// <summary>
        /// Accepts the same request type as BillPayment, so a caller can choose either path with
        /// one request object.
        /// </summary>
        Task<BaseResponse> BillPayment3DS(MobileBillPaymentRequest request);
        /// <summary>
        /// Takes a long id and an unparsed string payload instead of a request object.
        /// </summary>
        Task<BaseResponse> PaymentCallback3DS(long id, string payload);
        Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request);
        Task<BaseResponse> SaveBiller(BillerSaveRequest request);
        Task<BaseResponse> SavedBillerList(BaseRequest request);
        Task<BaseResponse> UpdateSavedBillers(BillerUpdateRequest request);
        Task<BaseResponse> DeleteBiller(BillerDeleteRequest request);
        Task<BaseResponse> GetBillerTransactions(BillerGetTransactionsRequest request);


    }
}
