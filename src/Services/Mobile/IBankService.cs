using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares bank operations. GetAllBanks sits apart from the list, create, fetch-for-edit, edit
    /// and approval group, although both it and List take a BaseRequest.
    /// </summary>
    public interface IBankService
    {
        Task<BaseResponse> GetAllBanks(BaseRequest request);
        
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> Create(BankCreateRequest request);
        Task<BaseResponse> GetForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(BankEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
    }
}
