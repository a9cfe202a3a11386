/*
 * Converts the session map returned by EChannelling into a list of Session objects, giving each a
 * sequential id and dropping the map keys. Each entry's value is turned into a JSON object, its
 * "id" is set, and it is then read back as a Session, so properties are matched by name.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Thyaga;
using EChannelling.Helpers.Responses;
using static EChannelling.Helpers.Responses.ECSuccessSessionData;
using Newtonsoft.Json.Linq;

namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// EChannelling Session Response
    /// </summary>
    class EChannellingSessionResponse : BaseResponse
    {

        /// <summary>
        /// Constructor For EChannelling Session Response
        /// </summary>
        /// <param name="ecSuccessSessionData">Session data from EChannelling API</param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public EChannellingSessionResponse(ECSuccessSessionData ecSuccessSessionData, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {

            List<Session> sessionData = new List<Session>();

            // ids count from 0 in enumeration order, so three entries get ids 0, 1 and 2.
            int id = 0;
            foreach (KeyValuePair<string, SessionData> entry in ecSuccessSessionData.result)
            {
                // The round trip through JObject maps same-named properties from SessionData onto
                // Session. Properties with no counterpart are dropped, and Session properties with
                // no source keep their defaults. A value that cannot convert to the target type
                // makes ToObject throw.
                JObject sessionObject = JObject.FromObject(entry.Value);
                // Setting "id" overwrites any id the session data already carries.
                sessionObject["id"] = id;
                sessionData.Add(sessionObject.ToObject<Session>());
                id++;
            }

            // The body holds only the sessions list; an empty result map gives an empty list.
            var response = new { sessions = sessionData };

            GenerateResponseInt(response, responseCode, statusCode);
        }
        class Session
        {
            public int id { get; set; }
            public int appTimeInterval { get; set; }
            public double hosFee { get; set; }
            public string docName { get; set; }
            public string docNo { get; set; }
            public string docForeignFee { get; set; }
            public int nextNo { get; set; }
            public string hosId { get; set; }
            public string remarks { get; set; }
            public string vatDocCharge { get; set; }
            public double docFee { get; set; }
            public string hosName { get; set; }
            public string startTime { get; set; }
            public string vatHosCharge { get; set; }
            public double amount { get; set; }
            public string hosForeignFee { get; set; }
            public string vatDocForeignCharge { get; set; }
            public string specID { get; set; }
            public int maxPatient { get; set; }
            public string activePatient { get; set; }
            public string foreignAmount { get; set; }
            public string appDate { get; set; }
            public string vatHosForeignCharge { get; set; }
            public string appDay { get; set; }
        }
    }
}
