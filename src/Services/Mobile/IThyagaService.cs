/*
 * Service calls behind the Thyaga mobile endpoints: products and approximates, then placing an
 * order directly or through 3-D Secure, whose callback takes an id and the payload as text, then
 * the final status and the transaction list.
 */
using ApplicationCore.Common;
using WelreRix.Requests.Mobile;

namespace WelreRix.Services.Mobile
{
    public interface IThyagaService
    {
        Task<BaseResponse> GetProducts(BaseRequest request);
        Task<BaseResponse> GetApproximates(ThyagaGetApproximatesRequest request);
        Task<BaseResponse> PlaceOrder(ThyagaPlaceOrderRequest request);
        Task<BaseResponse> PlaceOrder3DS(ThyagaPlaceOrderRequest request);
        Task<BaseResponse> PaymentCallback3DS(long id, string payload);
        Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request);
        Task<BaseResponse> GetThyagaTransactions(ThyagaGetTransactionsRequest request);
    }
}
