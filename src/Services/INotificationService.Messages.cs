/*
 * Declares two notification operations, CardPaymentNotification and SendMessage. Each takes its
 * own request type and returns a BaseResponse task.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using WelreRix.Requests.Mobile;

namespace WelreRix.Services
{
    public partial interface INotificationService
    {
        Task<BaseResponse> CardPaymentNotification(CardPaymentNotificationRequest request);
        Task<BaseResponse> SendMessage(SendNotificationServiceRequest request);
    }
}
