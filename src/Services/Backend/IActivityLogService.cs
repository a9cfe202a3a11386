/*
 * Declares activity-log access. List returns a BaseResponse. Info, Warning, Error and Debug each
 * take an ActivityType, a description and a user string, and return a plain Task with no result.
 */
using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    public interface IActivityLogService
    {
        Task<BaseResponse> List(ActivityLogListRequest request);        
        Task Info(ActivityType activity, string description, string user);
        Task Warning(ActivityType activity, string description, string user);
        Task Error(ActivityType activity, string description, string user);
        Task Debug(ActivityType activity, string description, string user);
    }
}
