/*
 * Declares the card and wallet operations, each returning a BaseResponse task. Most take typed
 * request objects, but AddCardCallback takes a user id and a raw data string.
 */
using ApplicationCore.Common;

namespace WelreRix.Requests.Mobile
{
    public interface IIPGService
    {
        Task<BaseResponse> GetAddCardPayload(BaseRequest request);
        Task<BaseResponse> GetCardList(BaseRequest request);
        Task<BaseResponse> GetUsersCardList(GetUserCardListRequest request);
        Task<BaseResponse> AddCardCallback(long user_id, string data);
        Task<BaseResponse> DeleteCard(DeleteCardRequest request);
        Task<BaseResponse> ClearWallet(ClearWalletRequest request);
    }
}
