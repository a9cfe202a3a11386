using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares advertisement maintenance: list, initial create data, save, fetch for edit, edit
    /// and approval. GetAdvertisementByCountry is a lookup keyed by an
    /// AdvertisementGetByCountryRequest. Every operation returns a BaseResponse task.
    /// </summary>
    public interface IAdvertisementService
    {
        Task<BaseResponse> List(BaseRequest request);        
        Task<BaseResponse> GetInitialCreateData(BaseRequest request);
        Task<BaseResponse> Save(AdvertisementSaveRequest request);
        Task<BaseResponse> GetForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(AdvertisementEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> GetAdvertisementByCountry(AdvertisementGetByCountryRequest request);
    }
}
