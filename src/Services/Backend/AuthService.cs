/*
 * Signs back-office users in and issues JWTs. Authenticate matches the username and hashed
 * password, loads the user's role, builds AuthData claims from both, and stores the signed token
 * on the user row. RefreshJwtToken issues a new token from the caller's existing claims.
 * IsAuthenticated accepts a token only if it equals the one stored for that user, so each new
 * login or refresh makes earlier tokens fail this check.
 */
using WelreRix.Models.Backend;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Responses.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using Logger_.NET_;
using Newtonsoft.Json;

namespace WelreRix.Services.Backend
{
    internal class AuthService : IAuthService
    {
        private IApplicationDBContext _dbContext;
        private IActivityLogService _ActivityLog;
        private Log _log;

        public AuthService(IApplicationDBContext dbContext, IActivityLogService activityLogService,Log log)
        {
            _dbContext = dbContext;
            _ActivityLog = activityLogService;
            _log = log;
        }

        public Task<bool> IsAuthenticated(long userId, string token)
        {
            // The query runs synchronously and its result is wrapped in a completed task; it needs
            // an exact match on both the id and the stored token.
            return Task.FromResult(_dbContext.Users.Any(x => x.id == userId && x.token == token));
        }

        public async Task<BaseResponse> Authenticate(AuthenticateRequest request)
        {
            Role? role = null;
            // The plain password is never compared; the stored column must hold the same
            // SupportUtils.CreateMD5 output.
            string password = SupportUtils.CreateMD5(request.Password);
            User? user = _dbContext.Users.Where(u => u.username == request.Username).Where(u => u.password == password).FirstOrDefault();
            if (user == null)
            {
                return BaseResponse.GenerateResponse(
                    new StringResponse("Username or Password is Incorrect"),
                    ResponseCode.USERNAME_PASSWORD_INCORRECT,
                    System.Net.HttpStatusCode.UnprocessableEntity
                );
            }
            // user.role is used as the primary key of Roles.
            role = _dbContext.Roles.Find(user.role);
            if (role == null)
            {
                _log.Warning("Auth endpoint", $"Role '{user.role}' not found");
                // The message text is the same as for a bad password, but the ResponseCode
                // differs, so only the code tells the two cases apart.
                return BaseResponse.GenerateResponse(
                    new StringResponse("Username or Password is Incorrect"),
                    ResponseCode.ROLE_NOT_FOUND,
                    System.Net.HttpStatusCode.UnprocessableEntity
                );
            }

            AuthData claims = new()
            {
                Id = user.id,
                UserType = user.type,
                Email = user.email,
                Branch = user.branch_code,
                Name = user.name,
                Username = user.username,
                Role = role.role_name,
                Permissions = role.permissions
            };
            string token = await GenerateJwtToken(claims);
            user.token = token;
            await _dbContext.SaveChangesAsync();
            await _ActivityLog.Info(ActivityTypes.LOGIN, $"user logged in", request.Username);

            return new AuthenticateResponse(user, token, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
        }

        public async Task<BaseResponse> RefreshJwtToken(BaseRequest request)
        {
            // The new token carries the claims already in request.Auth, not values reread from
            // Users or Roles, so role or permission changes since login are not picked up.
            string token = await GenerateJwtToken(request.Auth);
            _dbContext.Users.Find(request.Auth.Id).token = token;
            await _dbContext.SaveChangesAsync();

            return BaseResponse.GenerateResponse(
                new StringResponse(token),
                ResponseCode.SUCCESS,
                System.Net.HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Generate a JWT token with all of the signin user details 
        /// </summary>
        /// <returns>Returns the generated jwt token as a string</returns>
        private async Task<string> GenerateJwtToken(AuthData claims)
        {
            // Token lifetime and refresh window come from AppSettings, and the same secret key
            // signs every token.
            string token = JwtUtils.GenerateJwtToken(claims, AppSettings.SecretKey, AppSettings.TokenDuration, AppSettings.TokenRefreshDuration);
            // Storing the token here is what lets IsAuthenticated accept it. If no user row has
            // claims.Id, Find returns null and this line throws.
            _dbContext.Users.Find(claims.Id).token = token;
            await _dbContext.SaveChangesAsync();
            return token;
        }
    }
}
