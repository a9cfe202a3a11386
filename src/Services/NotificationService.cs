/*
 * Forwards notifications to an external notification API, whose base URL comes from
 * AppSettings.NotificationAPI, by POSTing JSON to three endpoints. Each method creates and
 * disposes its own HttpClient, writes START and END markers to the log and catches every
 * exception. CardPaymentNotification and SendMessage turn the outcome into a BaseResponse carrying
 * a success or failure code. SendTransactionNotification returns nothing and only logs failures.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Responses.Backend;
using WelreRix.Responses.Mobile;
using Logger_.NET_;
using Newtonsoft.Json;

namespace WelreRix.Services;

class NotificationService : INotificationService
{

    private Log _log;

    private IApplicationDBContext _dbContext;


    public NotificationService(
      Log log,
      IApplicationDBContext dBContext
    )
    {
        _log = log;
        _dbContext = dBContext;
    }

    /// <summary>
    /// Posts the whole request to /3ds-notification. On a success status it returns the remote body
    /// deserialized as a BaseResponse, so the caller receives the remote service's own codes.
    /// </summary>
    public async Task<BaseResponse> CardPaymentNotification(CardPaymentNotificationRequest request)
    {
        string start = "==== Send CardPaymentNotification - START ====";
        string end = "==== Send CardPaymentNotification - END ====";
        _log.Info(this.ToString(), start);

        try
        {
            string reqUrl = AppSettings.NotificationAPI + "/3ds-notification";
            HttpResponseMessage httpResponseMessage;
            using (HttpClient httpClient = new())
            {
                using (HttpRequestMessage httpRequest = new(new HttpMethod("POST"), reqUrl))
                {
                    httpRequest.Content = new StringContent(JsonConvert.SerializeObject(request));
                    httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                    // The blocking HttpClient.Send is used here, unlike the other methods, which
                    // await SendAsync.
                    httpResponseMessage = httpClient.Send(httpRequest);
                }
            }

            // The body is read for both outcomes: it is deserialized on success and logged on
            // failure.
            string stringResult = await httpResponseMessage.Content.ReadAsStringAsync();

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                BaseResponse result = JsonConvert.DeserializeObject<BaseResponse>(stringResult);
                _log.Info(this.ToString(), end);
                return result;
            }

            _log.Error("API Error", ("Recieved status code: " + httpResponseMessage.StatusCode.ToString()));
            _log.Info("Response", stringResult);
            _log.Info(this.ToString(), end);
            // Any non-success status becomes CardNotificationFailed with HTTP 422. The remote body
            // is logged, not returned.
            return BaseResponse.GenerateResponse(new ErrorResponse("Failed to send notification"), ResponseCode.CardNotificationFailed, HttpStatusCode.UnprocessableEntity);
        }
        catch (Exception ex)
        {
            _log.Error("Exception", ex);
            _log.Info(this.ToString(), end);
            // Exceptions from building, sending or parsing become ResponseCode.Exception with HTTP
            // 500 and the exception message.
            return BaseResponse.GenerateResponse(new ErrorResponse(ex.Message), ResponseCode.Exception, HttpStatusCode.InternalServerError);
        }


    }

    /// <summary>
    /// Sends only Title and Body to /sendMessage. On success it returns a fixed success response
    /// and ignores the remote body.
    /// </summary>
    public async Task<BaseResponse> SendMessage(SendNotificationServiceRequest request)
    {
        string start = "==== Send Notification - START ====";
        string end = "==== Send Notification - END ====";
        _log.Info(this.ToString(), start);

        try
        {
            string reqUrl = AppSettings.NotificationAPI + "/sendMessage";
            string jsonContent = JsonConvert.SerializeObject(new SendNotificationData
            {

                Title = request.Title,
                Body = request.Body

            });

            using (HttpClient httpClient = new())
            {
                using (HttpRequestMessage httpRequest = new(HttpMethod.Post, reqUrl))
                {
                    httpRequest.Content = new StringContent(jsonContent);
                    httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                    HttpResponseMessage response = await httpClient.SendAsync(httpRequest);
                    string stringResult = await response.Content.ReadAsStringAsync();
                    // Trimmed so surrounding whitespace does not reach the log on failure.
                    stringResult = stringResult.Trim();

                    if (response.IsSuccessStatusCode)
                    {
                        _log.Info(this.ToString(), end);
                        return BaseResponse.GenerateResponse(new SuccessResponse("Notification send succefully"), ResponseCode.CardNotificationSuccess, HttpStatusCode.OK);

                    }
                    else
                    {
                        _log.Error("API Error", ("Received status code: " + response.StatusCode.ToString()));
                        _log.Info("Response", stringResult);
                        _log.Info(this.ToString(), end);
                        return BaseResponse.GenerateResponse(new ErrorResponse("Failed to send notification"), ResponseCode.CardNotificationFailed, HttpStatusCode.UnprocessableEntity);
                    }
                }

            }
        }
        catch (Exception ex)
        {
            _log.Error("Exception", ex);
            _log.Info(this.ToString(), end);
            return BaseResponse.GenerateResponse(new ErrorResponse(ex.Message), ResponseCode.Exception, HttpStatusCode.InternalServerError);
        }

    }
    /// <summary>
    /// Posts to /transaction-notification. The anonymous object's property names tranId, fcmToken,
    /// title and body become the JSON keys.
    /// </summary>
    public async Task SendTransactionNotification(string tranId, string fcmToken, string title, string body)
    {
        string start = "==== Send TransactionNotification - START ====";
        string end = "==== Send TransactionNotification - END ====";
        _log.Info(this.ToString(), start);

        try
        {
            string reqUrl = AppSettings.NotificationAPI + "/transaction-notification";
            string jsonContent = JsonConvert.SerializeObject(new { tranId, fcmToken, title, body });

            using (HttpClient httpClient = new())
            {
                using (HttpRequestMessage httpRequest = new(HttpMethod.Post, reqUrl))
                {
                    httpRequest.Content = new StringContent(jsonContent);
                    httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                    HttpResponseMessage response = await httpClient.SendAsync(httpRequest);
                    // Failures are only logged; the caller gets no signal from a bad status code.
                    if (!response.IsSuccessStatusCode)
                    {
                        _log.Error("API Error", ("Received status code: " + response.StatusCode.ToString()));
                        _log.Info("Response", (await response.Content.ReadAsStringAsync()).Trim());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are swallowed, so awaiting this method never throws because of the remote
            // call.
            _log.Error("Exception", ex);
        }
        // Sits after the try/catch, so the END marker is logged on success, on a failed status and
        // on an exception.
        _log.Info(this.ToString(), end);
    }
}
