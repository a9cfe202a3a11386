using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares news maintenance: list, save, fetch for edit, edit and approval. GetNews is a
    /// separate retrieval taking a NewsGetRequest. Each operation returns a BaseResponse task.
    /// </summary>
    public interface INewsFeedService
    {
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> Save(NewsSaveRequest request);
        Task<BaseResponse> GetForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(NewsEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> GetNews(NewsGetRequest request);
    }
}
