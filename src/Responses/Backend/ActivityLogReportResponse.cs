/*
 * Turns a list of activity logs into a report body that carries the raw logs, the column
 * definitions in fields and one flattened, display-ready row per log. The constructor can read
 * fields because C# runs field initializers before the constructor body, so the list already
 * exists when the anonymous body object is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelreRix.Models.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Http;
using Thyaga;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// ActivityLog Report Response
    /// </summary>
    public class ActivityLogReportResponse : BaseResponse
    {
        /// <summary>
        /// Constructor or ActivityLogReportResponse
        /// </summary>
        /// <param name="logs"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public ActivityLogReportResponse(List<ActivityLog> logs, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
            // The projection keeps the log order. created_at is printed as "yyyy-MM-dd HH:mm:ss",
            // and the unset value DateTime.MinValue becomes "-" instead of a year-one timestamp.
            List<CustomRecord> _datarecords = logs.Select(x => new CustomRecord()
            {
                id = x.id,
                type = x.type,
                level = x.level,
                user = x.user,
                description = x.description,
                created_at = (x.created_at != DateTime.MinValue) ? x.created_at.ToString("yyyy-MM-dd HH:mm:ss") : "-",
            }).ToList();

            // records holds the logs as given, while datarecords holds the formatted rows that the
            // column keys point into.
            base.GenerateResponseInt(new { records = logs, fields = fields, datarecords = _datarecords }, responseCode: responseCode, status: statusCode);
        }
        /// <summary>
        /// The report's columns; each dataKey names a CustomRecord property.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>() {
            new ReportItem(){header = "ID", dataKey = "id", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Log Type", dataKey = "type", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Log Level", dataKey = "level", type = ReportItemTypes.STRING },
            new ReportItem(){header = "User", dataKey = "user", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Description", dataKey = "description", type = ReportItemTypes.STRING },
            new ReportItem(){header = "Log Date", dataKey = "created_at", type = ReportItemTypes.STRING },
        };
        /// <summary>
        /// Its property names are the keys the fields list refers to, so renaming one here needs
        /// the same change in fields.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set; }
            public string type { get; set; }
            public string level { get; set; }
            public string user { get; set; }
            public string description { get; set; }
            public string created_at { get; set; }
        }
    }

}
