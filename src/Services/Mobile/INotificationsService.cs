using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares notification maintenance: list, save, initial create data, fetch for edit, edit and
    /// approval. GetNotificationByCountry and MarkNotificationAsRead take their own request types.
    /// Every operation returns a BaseResponse task.
    /// </summary>
    public interface INotificationsService
    {
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> Save(NotificationSaveRequest request);
        Task<BaseResponse> GetInitialCreateData(BaseRequest request);
        Task<BaseResponse> GetForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(NotificationEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> GetNotificationByCountry(NotificationGetByCountryRequest request);
        /// <summary>
        /// Takes a GetReadNotificationRequest; the request type and method name differ in form.
        /// </summary>
        Task<BaseResponse> MarkNotificationAsRead(GetReadNotificationRequest request);
    }
}
