/*
 * Puts the dictionary's DocData values, without their keys, into a list under the key doctors and
 * passes it to GenerateResponseInt.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using EChannelling.Helpers.Responses;
using System.Net;

namespace WelreRix.Responses.Mobile
{
    internal class EChannellingDoctorListResponse : BaseResponse
    {
        public EChannellingDoctorListResponse(Dictionary<string, ECSucessDoctorListData.DocData> docMap, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            List<object> doctors = new List<object>();

            // Entries are added in the dictionary's enumeration order, and each key is discarded.
            foreach (KeyValuePair<string, ECSucessDoctorListData.DocData> entry in docMap)
            {
                doctors.Add(entry.Value);
            }

            var responseObj = new { doctors = doctors };
            GenerateResponseInt(responseObj, responseCode, statusCode);
        }
    }
}
