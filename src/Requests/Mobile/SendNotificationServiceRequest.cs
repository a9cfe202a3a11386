/*
 * Carries a notification Title and Body; neither is marked required.
 */
using ApplicationCore.Common;


namespace WelreRix.Requests.Mobile
{
    public class SendNotificationServiceRequest : BaseRequest
    {
        public string Title { get; set; }

        public string Body { get; set; }
             
    }
}
