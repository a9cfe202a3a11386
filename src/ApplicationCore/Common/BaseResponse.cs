/*
 * Builds the uniform response envelope: both factories create a BaseResponse and fill it through
 * GenerateResponseInt, storing the HTTP status as its int value beside the ResponseCode and the
 * payload object.
 */
using System.Net;
using ApplicationCore.Common.Data;

namespace ApplicationCore.Common
{
    /// <summary>
    /// The JSON body every endpoint answers with: the HTTP status, the response code and the data.
    /// </summary>
    public class BaseResponse
    {
        public int StatusCode { get; set; }
        public ResponseCode Code { get; set; }
        public object Data { get; set; }

        public static BaseResponse GenerateResponse(object data, ResponseCode responseCode, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            var response = new BaseResponse();
            response.GenerateResponseInt(data, responseCode, statusCode);
            return response;
        }

        /// <summary>
        /// Returns an already completed Task for callers that must return a task; no work runs
        /// asynchronously.
        /// </summary>
        public static Task<BaseResponse> GenerateResponseAsync(object data, ResponseCode responseCode, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return Task.FromResult(GenerateResponse(data, responseCode, statusCode));
        }

        protected void GenerateResponseInt(object data, ResponseCode responseCode, HttpStatusCode status)
        {
            Data = data;
            Code = responseCode;
            // HttpStatusCode.OK is stored as 200 and NotFound as 404.
            StatusCode = (int)status;
        }
    }
}
