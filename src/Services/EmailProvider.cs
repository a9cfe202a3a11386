/*
 * Builds HTML email bodies. Each method reads one template file from Assets/Emails under the
 * application's base directory, replaces its --TOKEN-- placeholders with values and returns the
 * finished string. The nested content classes carry the values that each builder places into its
 * template. Nothing is cached or shared between calls, so each call reads its template from disk
 * again.
 */
using System;
using System.IO;
using System.Net;
using ApplicationCore.Common.Utils;

namespace WelreRix.Services;

static class EmailProvider
{

    /// <summary>
    /// Every occurrence of --OTP-- in the template is replaced, so the template may show the code
    /// in more than one place.
    /// </summary>
    public static string OtpEmail(string otp)
    {
        // The path is resolved against the application's base directory rather than the working
        // directory, so the Assets/Emails files must be deployed next to the binaries.
        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/SMSEmail1.html"));
        response = response.Replace("--OTP--", otp);
        return response;
    }

    public static string DutyFreeRequestEmail(DutyFreeRequestMailContent content)
    {
        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/DFRequestSubmitEmail.html"));

        // Values are HTML-encoded, so markup in a field shows as text in the mail body.
        response = response.Replace("--USERNAME--", WebUtility.HtmlEncode(content.username));
        // string.Replace changes every occurrence of a token. WebUtility.HtmlEncode returns null
        // for a null field, and Replace with a null value removes the token, so a missing value
        // leaves a blank in the mail.
        response = response.Replace("--NAME--", WebUtility.HtmlEncode(content.customer_name));
        response = response.Replace("--NIC--", WebUtility.HtmlEncode(content.customer_nic));
        response = response.Replace("--CURRENT_PASSPORT--", WebUtility.HtmlEncode(content.current_passport));
        response = response.Replace("--PREVIOUS_PASSPORT--", WebUtility.HtmlEncode(content.previous_passport));
        response = response.Replace("--REFERENCE--", WebUtility.HtmlEncode(content.reference));

        return response;
    }

    public static string RefundRequestEmail(RefundRequestMailContent content)
    {
        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/RefundRequestEmail.html"));

        response = response.Replace("--NAME--", WebUtility.HtmlEncode(content.name));
        response = response.Replace("--UID--", WebUtility.HtmlEncode(content.uid));
        response = response.Replace("--REFERENCE--", WebUtility.HtmlEncode(content.reference));
        response = response.Replace("--TRANID--", WebUtility.HtmlEncode(content.tranid));

        return response;
    }

    public static string CeftFailEmail(CEFTFailMailContent content)
    {
        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/CeftFailEmail.html"));

        response = response.Replace("--NAME--", WebUtility.HtmlEncode(content.name));
        response = response.Replace("--UID--", WebUtility.HtmlEncode(content.uid));
        response = response.Replace("--REFERENCE--", WebUtility.HtmlEncode(content.reference));
        response = response.Replace("--TRANID--", WebUtility.HtmlEncode(content.tranid));
        response = response.Replace("--REASON--", WebUtility.HtmlEncode(content.reason));
        response = response.Replace("--CEFTTRANID--", WebUtility.HtmlEncode(content.ceft_tranid));

        return response;
    }
    /// <summary>
    /// Carries the values for DutyFreeRequestEmail. Each property fills the placeholder of the same
    /// meaning, for example customer_nic fills --NIC--.
    /// </summary>
    public class DutyFreeRequestMailContent
    {
        public string username { get; set; }
        public string customer_name { get; set; }
        public string customer_nic { get; set; }
        public string previous_passport { get; set; }
        public string current_passport { get; set; }
        public string reference { get; set; }
    }

    /// <summary>
    /// Carries the values for RefundRequestEmail, which fill --NAME--, --UID--, --REFERENCE-- and
    /// --TRANID--.
    /// </summary>
    public class RefundRequestMailContent
    {
        public string name { get; set; }
        public string uid { get; set; }
        public string reference { get; set; }
        public string tranid { get; set; }

    }

    /// <summary>
    /// Carries the values for CeftFailEmail. It has the same four fields as the refund content plus
    /// reason and ceft_tranid, which fill --REASON-- and --CEFTTRANID--.
    /// </summary>
    public class CEFTFailMailContent
    {
        public string name { get; set; }
        public string uid { get; set; }
        public string reference { get; set; }
        public string tranid { get; set; }
        public string reason { get; set; }
        public string ceft_tranid { get; set; }

    }

    /// <summary>
    /// Fills --USERNAME-- and --CUSTOMERNAME-- in the KYC approval template.
    /// </summary>
    public static string KycApproveEmail(KycApproveContent content)
    {

        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/KycApproveEmail.html"));

        response = response.Replace("--USERNAME--", WebUtility.HtmlEncode(content.username));
        response = response.Replace("--CUSTOMERNAME--", WebUtility.HtmlEncode(content.customer_name));

        return response;

    }

    /// <summary>
    /// Carries the values for KycApproveEmail.
    /// </summary>
    public class KycApproveContent
    {
        public string username { get; set; }
        public string customer_name { get; set; }
    }

    /// <summary>
    /// Carries the single value KycRejectEmail needs, used for --CUSTOMERNAME--.
    /// </summary>
    public class KycRejectContent
    {
        public string customer_name { get; set; }
    }

    /// <summary>
    /// Fills only --CUSTOMERNAME--; any other token in the rejection template is left as written.
    /// </summary>
    public static string KycRejectEmail(KycRejectContent content)
    {

        string response = SupportUtils.LoadStringFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Assets/Emails/KycRejectEmail.html"));

        response = response.Replace("--CUSTOMERNAME--", WebUtility.HtmlEncode(content.customer_name));

        return response;

    }
}
