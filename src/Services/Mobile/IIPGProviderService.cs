using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares IPG provider operations. GetProviderCurrencies takes no arguments, and
    /// GetAllProviders takes its own request type. List, EnableDisable and Approval serve backend
    /// maintenance.
    /// </summary>
    public interface IIPGProviderService
    {
        Task<BaseResponse> GetAllProviders(IPGProviderGetAllRequest request);
        Task<BaseResponse> GetProviderCurrencies();
        Task<BaseResponse> List(BaseRequest request);        
        Task<BaseResponse> EnableDisable(IPGProviderEnableDisableRequest request);                
        Task<BaseResponse> Approval(ApprovalRequest request);
    }
}
