/*
 * Turns two code-to-name maps, one of hospitals and one of specialities, into lists of code and
 * name pairs and sends them as hospitals and specializations. The lists are filled after the body
 * object is created; this works because the object holds references to the same lists.
 */
using System.Collections.Generic;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using EChannelling.Helpers.Responses;
using Newtonsoft.Json;
using Thyaga;

namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// EChannelling Initial Data Response
    /// </summary>
    public class EChannellingInitialDataResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hospitalMap"></param>
        /// <param name="specialityMap"></param>
        /// <param name="responseCode"></param>
        /// <param name="status"></param>
        public EChannellingInitialDataResponse(Dictionary<string, string> hospitalMap, Dictionary<string, string> specialityMap, ResponseCode responseCode, System.Net.HttpStatusCode status)
        {
            List<HospitalData> hospitalDataslist = new List<HospitalData>();
            List<SpecializationData> specializationDatalist = new List<SpecializationData>();

            // The body is built before the loops. It keeps references to both lists, so the
            // entries added below appear in it.
            var data = new { specializations = specializationDatalist, hospitals = hospitalDataslist };

            // Entries follow the dictionary's enumeration order, which Dictionary does not promise
            // to be sorted. An empty map gives an empty list.
            foreach (var hospitals in hospitalMap)
            {
                HospitalData OBJ = new HospitalData
                {
                    hospitalCode = hospitals.Key,
                    hospitalName = hospitals.Value
                };

                hospitalDataslist.Add(OBJ);
            }

            foreach (var specializations in specialityMap)
            {
                // The speciality key becomes specializationID, and the value becomes its name.
                SpecializationData OBJ = new SpecializationData
                {
                    specializationID = specializations.Key,
                    specializationName = specializations.Value,
                };

                specializationDatalist.Add(OBJ);
            }

            base.GenerateResponseInt(data, responseCode, status);
        }

        private class HospitalData
        {
            public string hospitalCode { get; set; }
            public string hospitalName { get; set; }
        }

        private class SpecializationData
        {
            public string specializationID { get; set; }
            public string specializationName { get; set; }
        }
    }
}
