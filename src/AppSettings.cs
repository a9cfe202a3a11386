/*
 * Holds process-wide configuration in static properties: keys, durations, limits, mail recipient
 * lists and configuration objects for email, SMS, Pusher, payment and other integrations. Nothing
 * here sets or checks them, so each must be assigned before it is first read. Until then,
 * references are null and ints are zero.
 */
using System.Collections.Generic;
using Email;
using DirectPay.IPG;
using DirectPay.CEFT;
using SMS.Dialog;
using DirectPay.Biller;
using Thyaga;
using EChannelling;

namespace WelreRix
{
    static class AppSettings
    {
        public static string SecretKey { get; set; }

        public static string AppSecretKey { get; set; }

        public static string OTPSecretKey { get; set; }

        public static int OTPResendDuration { get; set; }

        public static int TokenDuration { get; set; }
        
        public static int TokenRefreshDuration { get; set; }

        public static int MaxDevicesPerUser { get; set; }

        public static string NotificationAPI { get; set; }

        public static List<string> RefundRequestMails { get; set; }
        /// <summary>
        /// The CEFT fund transfer timer sends one failure mail to each address in this list. If the
        /// list is null, that loop throws, and the timer only logs the error.
        /// </summary>
        public static List<string> CeftFailMails { get; set; }

        public static EmailConfiguration EmailConfiguration { get; set; }

        public static DialogSMSConfiguration DialogSMSConfiguration { get; set; }

        public static Data.PusherConfiguration PusherConfiguration { get; set; }

        public static DPIPGConfiguration IPGConfiguration { get; set; }

        public static CEFTConfiguration CEFTConfiguration { get; set; }

        public static BillerConfiguration BillerConfiguration { get; set; }

        public static ThyagaConfiguration ThyagaConfiguration { get; set; }

        public static EChannellingConfiguration EChannellingConfiguration { get; set; }
    }
}
