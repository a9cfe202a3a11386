/*
 * Converts the successful biller data into Biller objects, each carrying a code, name, provider
 * image and at most one set of validation rules. The body object is created before the loop and
 * holds a reference to the billers list, so the billers added later appear in it.
 */
using System.Collections.Generic;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using DirectPay.Helpers.Responses.Models;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Thyaga;


namespace WelreRix.Responses.Mobile
{
    /// <summary>
    /// Get Billers Response
    /// </summary>
    class GetBillersResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="successBiller"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public GetBillersResponse(SuccessBillerData successBiller, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
            List<Biller> billers = new List<Biller>();
            var data = new { billers = billers };

            foreach (SuccessBillerData.BillerDatum biller in successBiller.billerData)
            {
                var tmpBiller = new Biller();
                tmpBiller.billerCode = biller.billerCode;
                tmpBiller.billerName = biller.billerName;
                tmpBiller.providerImage = biller.providerImage;
                // Only the first validation entry is copied, and any others are ignored; with no
                // entries, validations stays null. The validations list itself must not be null,
                // since Count is read directly.
                if (biller.validations.Count > 0)
                {
                    var val = new Validations();
                    val.minLength = biller.validations[0].minLength;
                    val.maxLength = biller.validations[0].maxLength;
                    val.isNum = biller.validations[0].isNum;
                    val.isMobile = biller.validations[0].isMobile;
                    val.convenienceFee = biller.validations[0].convenienceFee;
                    tmpBiller.validations = val;
                }
                // Billers keep their input order.
                billers.Add(tmpBiller);
            }
            base.GenerateResponseInt(data, responseCode, statusCode);
        }

        /// <summary>
        /// Biller
        /// </summary>
        public class Biller
        {
            public string billerCode { get; set; }
            public string billerName { get; set; }
            public string providerImage { get; set; }
            public Validations validations { get; set; }
        }

        /// <summary>
        /// validations
        /// </summary>
        public class Validations
        {
            /// <summary>
            /// isNum and isMobile are copied as integers, not converted to booleans, and
            /// convenienceFee stays a string as received.
            /// </summary>
            public int minLength { get; set; }
            public int maxLength { get; set; }
            public int isNum { get; set; }
            public int isMobile { get; set; }
            public string convenienceFee { get; set; }
        }

    }
}
