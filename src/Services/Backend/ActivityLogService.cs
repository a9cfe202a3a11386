/*
 * Records activity log entries and reads them back for a time window. Info, Warning, Error and
 * Debug each pass a fixed warning level to the private Create, which fills in the entry and saves
 * it straight away, so every logging call is its own save. List returns the stored entries newest
 * first.
 */
using Microsoft.EntityFrameworkCore;
using WelreRix.Models.Backend;
using WelreRix.Persistance;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Requests;
using WelreRix.Requests.Backend;
using System.Net;
using System.Security.Cryptography;

namespace WelreRix.Services.Backend
{
    internal class ActivityLogService : IActivityLogService
    {
        private IApplicationDBContext _dbContext;
        public ActivityLogService(IApplicationDBContext dBContext)
        {
            _dbContext = dBContext;
        }

        public async Task<BaseResponse> List(ActivityLogListRequest request)
        {
            var logList = new List<ActivityLog>();

            // An unset end date (DateTime.MinValue) is read as "up to the current local time".
            if(request.end_date == DateTime.MinValue)
            {
                request.end_date = DateTime.Now;
            }

            // Both bounds are exclusive, so an entry stamped exactly at start_date or end_date is
            // left out.
            var loglist = await _dbContext.ActivityLogs.Where(x => x.created_at > request.start_date).Where(x => x.created_at < request.end_date).OrderByDescending(x => x.created_at).ToListAsync();

            return BaseResponse.GenerateResponse(new { logList = loglist }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
        }

        private async Task Create(ActivityType activity, WarningLevel level, string description, string user)
        {
            var log = new ActivityLog();
            // Only the underlying values of the activity type and the warning level are stored,
            // not the objects themselves.
            log.type = activity.value;
            log.level = level.value;
            log.description = description;
            log.user = user;

            // Saving here also commits any other changes already pending on the same context.
            _dbContext.ActivityLogs.Add(log);
            await _dbContext.SaveChangesAsync();
        }

        public async Task Info(ActivityType activity, string description, string user)
        {
            await Create(activity, WarningLevels.INFO, description, user);
        }

        public async Task Warning(ActivityType activity, string description, string user)
        {
            await Create(activity, WarningLevels.WARNING, description, user);
        }

        public async Task Error(ActivityType activity, string description, string user)
        {
            await Create(activity, WarningLevels.ERROR, description, user);
        }

        public async Task Debug(ActivityType activity, string description, string user)
        {
            await Create(activity, WarningLevels.DEBUG, description, user);
        }
    }
}
