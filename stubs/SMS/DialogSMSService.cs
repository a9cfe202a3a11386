// Stand-in for the Dialog SMS gateway client (SMS.Dialog): no message leaves the machine; each one
// is written to the log with its number and reference, so that an OTP can be read there.
using Logger_.NET_;

namespace SMS.Dialog
{
    public class DialogSMSConfiguration
    {
    }

    public class DialogSMSService
    {
        private readonly Log _log;

        public DialogSMSService(Log log)
        {
            _log = log;
        }

        public void SendSMS(string phoneNumber, string reference, string message)
        {
            _log.Info("SMS", $"to {phoneNumber} (ref {reference}): {message}", true);
        }
    }
}
