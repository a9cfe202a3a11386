/*
 * Response bodies for the mobile OTP, device, reference-data and configuration calls, and the
 * ResponseCode values they report. Each class takes all its values through its constructor, and
 * its lower-case and snake_case property names are what gets serialized, so renaming a property
 * changes the field the app receives. The codes in Constants go into the code property of
 * MessageCodeResponse, GetOTPResponse and GetDeviceResponse.
 */
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Models.Mobile;

namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// The response codes of the OTP, device and reference-data calls.
    /// </summary>
    public static class Constants
    {
        public const ResponseCode RESPONSE_CODE_SUCCESS = ResponseCode.SUCCESS;
        public const ResponseCode RESPONSE_CODE_FAILED = ResponseCode.FAILED;
        /// <summary>
        /// This is not the same code as RESPONSE_CODE_FAILED despite the near-identical name: it
        /// maps to UnknownFailure, not FAILED.
        /// </summary>
        public const ResponseCode RESPONSE_CODE_FAILURE = ResponseCode.UnknownFailure;
        /// <summary>
        /// From here on the codes are plain numbers cast to ResponseCode, which C# allows whether
        /// or not the enum names the value; each must stay distinct from the others and from the
        /// enum's own members, or two failures become indistinguishable.
        /// </summary>
        public const ResponseCode RESPONSE_CODE_FAILED_OTP_RESEND_ERROR = (ResponseCode)0x9201;
        public const ResponseCode RESPONSE_CODE_FAILED_OTP_RESEND_ERROR_EXCEED_LATEST_OTP_RESEND_DURATION = (ResponseCode)0x9202;
        public const ResponseCode RESPONSE_CODE_FAILED_OTP_SENDING_ERROR = (ResponseCode)0x9203;
        public const ResponseCode RESPONSE_CODE_FAILED_NO_OTP_FOUND = (ResponseCode)0x9204;
        public const ResponseCode RESPONSE_CODE_FAILED_OTP_EXPIRED = (ResponseCode)0x9205;
        public const ResponseCode RESPONSE_CODE_FAILED_OTP_INVALID = (ResponseCode)0x9206;
        public const ResponseCode RESPONSE_CODE_FAILED_KEY_SAVING_ERROR = (ResponseCode)0x9207;
        public const ResponseCode RESPONSE_CODE_FAILED_NO_DEVICE_FOUND = (ResponseCode)0x9208;
        public const ResponseCode RESPONSE_CODE_FAILED_DEVICE_NOT_SAVED = (ResponseCode)0x9209;
        public const ResponseCode RESPONSE_CODE_FAILED_DEVICE_LIMIT_EXCEEDED = (ResponseCode)0x920A;
    }

    public class MessageResponse
    {
        public string message { get; set; }
        public MessageResponse(string message) { this.message = message; }
    }

    /// <summary>
    /// Pairs a text with one of the Constants codes, for answers where the code matters as much as
    /// the message.
    /// </summary>
    public class MessageCodeResponse
    {
        public string message { get; set; }
        public ResponseCode code { get; set; }
        public MessageCodeResponse(string message, ResponseCode code) { this.message = message; this.code = code; }
    }

    public class GetOTPTokenResponse
    {
        public string token { get; set; }
        public GetOTPTokenResponse(string token) { this.token = token; }
    }

    /// <summary>
    /// The constructor's resendDuration ends up in resend_duration; the timestamp is stored as text
    /// exactly as the caller formatted it.
    /// </summary>
    public class GetOTPResponse
    {
        public string timestamp { get; set; }
        public int resend_duration { get; set; }
        public ResponseCode code { get; set; }
        public GetOTPResponse(string timestamp, int resendDuration, ResponseCode code) { this.timestamp = timestamp; resend_duration = resendDuration; this.code = code; }
    }

    public class GetDeviceResponse
    {
        public ResponseCode code { get; set; }
        public string message { get; set; }
        public bool has_device_key { get; set; }
        public bool has_device_token { get; set; }
        /// <summary>
        /// Both flags default to false, so a failure answer built from only a code and a message
        /// reports neither a device key nor a device token.
        /// </summary>
        public GetDeviceResponse(ResponseCode code, string message, bool hasDeviceKey = false, bool hasDeviceToken = false)
        {
            this.code = code;
            this.message = message;
            has_device_key = hasDeviceKey;
            has_device_token = hasDeviceToken;
        }
    }

    public class GetSecurityQuestionResponse
    {
        public List<SecurityQuestion> questions { get; set; }
        public GetSecurityQuestionResponse(List<SecurityQuestion> questions) { this.questions = questions; }
    }

    public class GetAllCurrencyResponse
    {
        /// <summary>
        /// Typed as object, so whatever shape the caller passes is serialized as is.
        /// </summary>
        public object currencies { get; set; }
        public GetAllCurrencyResponse(object currencies) { this.currencies = currencies; }
    }

    public class GetAllCountriesResponse
    {
        public List<Country> countries { get; set; }
        public GetAllCountriesResponse(List<Country> countries) { this.countries = countries; }
    }

    public class GetConfigurationResponse
    {
        public PusherConfiguration pusher { get; set; }
        public GetConfigurationResponse(PusherConfiguration pusher) { this.pusher = pusher; }
    }
}
