/*
 * Declares sending a titled notification about one transaction to the given token.
 */
using System.Threading.Tasks;

namespace WelreRix.Services
{
    public partial interface INotificationService
    {
        Task SendTransactionNotification(string tranId, string fcmToken, string title,string body);
    }
}
