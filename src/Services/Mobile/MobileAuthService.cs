/*
 * Authenticates mobile users either by a device signature or by a hashed password, then issues a
 * JWT and stores it on the user's row so later calls can be checked against it. Authenticate finds
 * the user by username or by either of two NIC forms, rejects disabled accounts, builds the claims
 * and calls GenerateJwtToken, which writes the token and saves. IsAuthenticated compares an
 * incoming token with that stored value, so only the most recently issued token for a user passes.
 * ValidatePIN and RefreshJwtToken look the user up by the id in the request's auth data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using WelreRix.Handlers;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Responses.Mobile;
using Logger_.NET_;
using Newtonsoft.Json;

namespace WelreRix.Services.Mobile
{
  internal class MobileAuthService : IMobileAuthService
  {
    private IApplicationDBContext _dbContext;
    private Log _log;

    public MobileAuthService(IApplicationDBContext dBContext, Log log)
    {
      this._dbContext = dBContext;
      this._log = log;
    }

    public Task<bool> IsAuthenticated(long userId, string token)
    {
      // The query runs synchronously and is wrapped in a completed task. It is true only when the
      // row with this id holds exactly this token.
      return Task.FromResult(this._dbContext.MobileUsers.Any(x => x.id == userId && x.token == token));
    }

    public async Task<BaseResponse> Authenticate(MobileAuthRequest request)
    {
      MobileUser user;
      if (request.IsBiometric)
      {
        // Both nics[0] and nics[1] are read in the queries below, so ConvertNIC's result needs at
        // least two elements.
        string[] nics = SupportUtils.ConvertNIC(request.Username);
        user = this._dbContext.MobileUsers.Where(u => u.username == request.Username || u.nic == nics[0] || u.nic == nics[1]).FirstOrDefault();
        // The device is matched by uid equal to the raw username, not the resolved user id,
        // together with the device UUID.
        MobileDevice mobileDevice = this._dbContext.MobileDevices.Where(x => x.uid == request.Username).Where(x => x.device_uuid == request.DeviceUuid).FirstOrDefault();
        // The checks run in a fixed order: user, then device, then device key, then signature.
        // That order decides which error code the caller gets.
        if (user == null)
          return await BaseResponse.GenerateResponseAsync(new { message = "User not found" }, ResponseCode.ERR_AUTH_USER_NOT_FOUND, HttpStatusCode.UnprocessableEntity);
        if (mobileDevice == null)
          return await BaseResponse.GenerateResponseAsync(new { message = "Device not registered" }, ResponseCode.ERR_AUTH_DEVICE_NOT_REGISTERED, HttpStatusCode.UnprocessableEntity);
        if (string.IsNullOrEmpty(mobileDevice.device_key))
          return await BaseResponse.GenerateResponseAsync(new { message = "Device not regitered for biometric" }, ResponseCode.ERR_AUTH_DEVICE_NOT_REGISTERED_BIO, HttpStatusCode.UnprocessableEntity);
        if (!this.VerifyBiometricSignature(request.Signature, mobileDevice.device_key, request.IsIOS))
          return await BaseResponse.GenerateResponseAsync(new { message = "Signature verification failed" }, ResponseCode.ERR_AUTH_DEVICE_SIGNATURE, HttpStatusCode.UnprocessableEntity);
      }
      else
      {
        string password = SupportUtils.CreateMD5(request.Password);
        string[] nics = SupportUtils.ConvertNIC(request.Username);
        // The password hash is compared inside the query, so an unknown username and a wrong
        // password give the same response.
        user = this._dbContext.MobileUsers.Where(u => u.username == request.Username || u.nic == nics[0] || u.nic == nics[1]).Where(u => u.password == password).FirstOrDefault();
        if (user == null)
          return await BaseResponse.GenerateResponseAsync(new { message = "Invalid credentials", code = 36865 }, ResponseCode.ERR_INVALID_CREDENTIALS, HttpStatusCode.UnprocessableEntity);
      }
      // Both branches reach this point with a non-null user. The disabled flag is checked only
      // after credentials pass.
      if (user.disabled == 1)
        return await BaseResponse.GenerateResponseAsync(new { message = "User disabled", code = 36866 }, ResponseCode.ERR_ACC_DISABLED, HttpStatusCode.UnprocessableEntity);
      AuthData claims = new AuthData();
      claims.Id = user.id;
      claims.UserType = UserTypes.MOBILE;
      claims.Email = user.email == null ? "" : user.email;
      claims.Branch = "";
      claims.Name = user.first_name;
      claims.Username = user.username;
      claims.Role = "";
      claims.Permissions = new List<string>();
      // GenerateJwtToken has already stored and saved this token, so the assignment and save below
      // write the same value again.
      string token = await this.GenerateJwtToken(claims);
      user.token = token;
      await this._dbContext.SaveChangesAsync();
      return new MobileAuthResponse(user, token, ResponseCode.SUCCESS, HttpStatusCode.OK);
    }

    public async Task<BaseResponse> ValidatePIN(MobileValidatePinRequest request)
    {
      string password = SupportUtils.CreateMD5(request.password);
      // The MD5 of the submitted value is compared against the stored hash of the user named by
      // the auth id.
      if (password == this._dbContext.MobileUsers.Find(request.Auth.Id).password)
        return await BaseResponse.GenerateResponseAsync(new { message = "Validation success" }, ResponseCode.SUCCESS, HttpStatusCode.OK);
      return await BaseResponse.GenerateResponseAsync(new { message = "Validation failed", code = 36865 }, ResponseCode.ERR_INVALID_PASSWORD, HttpStatusCode.UnprocessableEntity);
    }

    public async Task<BaseResponse> RefreshJwtToken(BaseRequest request)
    {
      string newToken = await this.GenerateJwtToken(request.Auth);
      this._dbContext.MobileUsers.Find(request.Auth.Id).token = newToken;
      await this._dbContext.SaveChangesAsync();
      return BaseResponse.GenerateResponse(new { token = newToken }, ResponseCode.SUCCESS, HttpStatusCode.OK);
    }

    private bool VerifyBiometricSignature(string signature, string device_key, bool isIOS = false)
    {
      // Non-iOS keys are wrapped in PEM header and footer lines before verification. iOS keys go
      // to VerifySignature2 unchanged. Both verify against the same fixed message.
      return !isIOS ? SupportUtils.VerifySignature("-----BEGIN PUBLIC KEY-----" + device_key + "-----END PUBLIC KEY-----", signature, "letsfuckinsignthis") : SupportUtils.VerifySignature2(device_key, signature, "letsfuckinsignthis");
    }

    private async Task<string> GenerateJwtToken(AuthData claims)
    {
      // Lifetime and refresh window come from AppSettings. The token is written to the user found
      // by claims.Id and saved immediately, so every caller persists it.
      string token = JwtUtils.GenerateJwtToken(claims, AppSettings.SecretKey, AppSettings.TokenDuration, AppSettings.TokenRefreshDuration);
      this._dbContext.MobileUsers.Find(claims.Id).token = token;
      await this._dbContext.SaveChangesAsync();
      return token;
    }
  }
}
