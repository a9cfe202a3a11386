/*
 * Runs a maker-checker flow for the currency rates of one payment gateway provider, keyed by
 * provider_bank_code. List returns the provider, its unlocked currency rows and the pending
 * currency change requests the caller may act on. Save does not change the currency rows. It
 * stores the proposed rates and a snapshot of the current ones as JSON in a pending ChangeRequest,
 * and sets the provider's locked flag. Approval later reads that JSON back. When approving, it
 * copies rates and disabled flags onto the existing rows. In both the approve and reject cases it
 * marks the request decided and clears the provider lock.
 */
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Responses.Backend;
using WelreRix.Services.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Logger_.NET_;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace WelreRix.Services.Mobile
{
    internal class IPGCurrencyService : IIPGCurrencyService
    {
        private IActivityLogService _ActivityLog;
        private IApplicationDBContext _dbContext;
        private Log _log;
        /// <summary>
        /// Tags every change request this service writes and filters every change request it reads,
        /// so requests from other modules never reach these methods.
        /// </summary>
        private readonly string _Module = BackendModules.IPG_CURRENCY;

        public IPGCurrencyService(IActivityLogService activityLog,
            IApplicationDBContext dBContext,
            Log log)
        {
            _ActivityLog = activityLog;
            _dbContext = dBContext;
            _log = log;
        }

        public async Task<BaseResponse> List(IPGCurrencyListRequest request)
        {
            // First throws when no provider has the code, and nothing here catches it, so the
            // exception leaves the method.
            IPGProvider provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == request.provider_bank_code).First();

            // Only currency rows whose own locked value is 0 are listed; the provider's locked
            // flag set by Save is a separate column and does not filter this list.
            List<IPGCurrency> providerCurrencies = _dbContext.IPGCurrencies
                .Where(x => x.provider_bank_code == request.provider_bank_code)
                .Where(x => x.locked == 0).ToList();

            // Super admins see all pending requests of this module, while other users see only
            // those raised by someone else, since Approval refuses to let them decide their own.
            List<ChangeRequest> changeRequest;
            if (request.Auth.IsSuperAdmin())
            {
                changeRequest = _dbContext.ChangeRequests.Where(cr => cr.type == _Module).Where(cr => cr.auth_action == AuthActions.PENDING).ToList();
            }
            else
            {
                changeRequest = _dbContext.ChangeRequests.Where(cr => cr.type == _Module).Where(cr => cr.auth_action == AuthActions.PENDING).Where(cr => cr.requested_by != request.Auth.Username).ToList();
            }

            // All queries above run synchronously, so the finished result is wrapped in a
            // completed task.
            return await Task.FromResult(new IPGCurrencyListResponse(provider, providerCurrencies, changeRequest, ResponseCode.Success, HttpStatusCode.OK));
        }

        public async Task<BaseResponse> Save(IPGCurrencyCreateRequest request)
        {
            try
            {
                // Two payloads of the same shape are built: currencyDetails holds the proposed
                // values and becomes new_record, and currencyDetailsOriginal holds the stored
                // values and becomes original_record.
                IPGCurrencyCR currencyDetailsOriginal = new IPGCurrencyCR();
                IPGCurrencyCR currencyDetails = new IPGCurrencyCR();
                currencyDetailsOriginal.provider_bank_code = request.provider_bank_code;
                currencyDetails.provider_bank_code = request.provider_bank_code;
                currencyDetailsOriginal.currencies = new List<IPGCurrencyData>();
                currencyDetails.currencies = new List<IPGCurrencyData>();

                // A null currencies list throws here and is turned into a 500 response by the
                // catch; an empty list still creates a request whose approval changes no rows but
                // clears the lock.
                foreach (IPGCurrencyData item in request.currencies)
                {
                    IPGCurrencyData tempObj = new IPGCurrencyData();
                    // The provider code comes from the request rather than the item, so every
                    // proposed entry is later matched against the requested provider's rows in
                    // Approval.
                    tempObj.provider_bank_code = request.provider_bank_code;
                    tempObj.currency_code = item.currency_code;
                    tempObj.transaction_rate = item.transaction_rate;
                    tempObj.settlement_rate = item.settlement_rate;
                    tempObj.disabled = item.disabled;
                    currencyDetails.currencies.Add(tempObj);
                }

                ChangeRequest changeRequest = new ChangeRequest();
                changeRequest.type = _Module;
                changeRequest.pending_action = PendingActions.UPDATE;
                changeRequest.auth_action = AuthActions.PENDING;
                changeRequest.new_record = JsonConvert.SerializeObject(currencyDetails);
                changeRequest.requested_branch_code = request.Auth.Branch;
                changeRequest.requested_by = request.Auth.Username;

                // A missing provider throws here, inside the try, and yields a 500 response
                // carrying the exception message.
                IPGProvider provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == request.provider_bank_code).First();

                // Unlike List, this snapshot includes locked currency rows, so original_record
                // reflects every stored row for the provider.
                List<IPGCurrency> providerCurrencies = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == request.provider_bank_code).ToList();

                foreach (IPGCurrency item in providerCurrencies)
                {
                    IPGCurrencyData tempObj = new IPGCurrencyData();
                    tempObj.provider_bank_code = item.provider_bank_code;
                    tempObj.currency_code = item.currency_code;
                    tempObj.transaction_rate = item.transaction_rate;
                    tempObj.settlement_rate = item.settlement_rate;
                    tempObj.disabled = item.disabled;
                    currencyDetailsOriginal.currencies.Add(tempObj);
                }

                changeRequest.original_record = JsonConvert.SerializeObject(currencyDetailsOriginal);

                // The new change request and the provider lock are written together by the single
                // save below.
                _dbContext.ChangeRequests.Add(changeRequest);
                provider.locked = 1;

                await _dbContext.SaveChangesAsync();
                _log.Info("Save IPG Currencies", "Currencies sent for approval", false);
                await _ActivityLog.Warning(ActivityTypes.CREATE, "Currencies save request : Provider bank code - " + request.provider_bank_code, request.Auth.Username);
                return BaseResponse.GenerateResponse(new { message = "Currency details sent for approval" }, ResponseCode.Success, HttpStatusCode.OK);

            } catch (System.Exception ex)
            {
                _log.Info("Exception", ex, false);
                return BaseResponse.GenerateResponse(new { message = ex.Message }, ResponseCode.ExceptionOccured, HttpStatusCode.InternalServerError);
            }
        }

        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            // The type check keeps this service from acting on a request id that belongs to
            // another module.
            ChangeRequest changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

            // A non-super-admin cannot decide a request they raised, but a super admin can; this
            // check runs before the pending check, so it applies even to requests already decided.
            if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
            {
                return BaseResponse.GenerateResponse(new { message = "Same user detected" }, ResponseCode.SameUserDetected, HttpStatusCode.UnprocessableEntity);
            }

            if (changeRequest != null)
            {
                if (changeRequest.auth_action != AuthActions.PENDING)
                {
                    return BaseResponse.GenerateResponse(new { message = "This request has already been Approved/Rejected" }, ResponseCode.RequestAlreadyUpdated, HttpStatusCode.UnprocessableEntity);
                }

                // new_record is the JSON written by Save, so its provider code and currency list
                // are what get applied.
                IPGCurrencyCR newCurrencyDetails = JsonConvert.DeserializeObject<IPGCurrencyCR>(changeRequest.new_record);

                if (request.actionTaken == "approve")
                {

                    // The provider is loaded before the rates so its lock can be cleared in the
                    // same save as the rate changes.
                    IPGProvider provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == newCurrencyDetails.provider_bank_code).First();

                    foreach (IPGCurrencyData item in newCurrencyDetails.currencies)
                    {
                        // A proposed currency with no stored row is skipped.
                        IPGCurrency providerCurrency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == item.provider_bank_code).Where(x => x.currency_code == item.currency_code).FirstOrDefault();

                        if (providerCurrency != null)
                        {
                            // Only the two rates and the disabled flag are copied; other columns,
                            // including the row's own locked value, stay as stored.
                            providerCurrency.transaction_rate = item.transaction_rate;
                            providerCurrency.settlement_rate = item.settlement_rate;
                            providerCurrency.disabled = item.disabled;
                        }
                    }

                    // Clearing the lock here and in the reject branch ends the pending state that
                    // Save started.
                    provider.locked = 0;

                    ChangeRequest changeRequestObj = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestObj.auth_action = AuthActions.APPROVED;
                    changeRequestObj.authenticated_by = request.Auth.Username;

                    await _dbContext.SaveChangesAsync();

                    // Inside this branch actionTaken is always "approve", so the logged text says
                    // approved.
                    string emailBody = $"Currency records were {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : Provider - {newCurrencyDetails.provider_bank_code}";
                    await _ActivityLog.Info(ActivityTypes.APPROVE, emailBody, request.Auth.Username);

                    return BaseResponse.GenerateResponse(new { message = "Request approved successfully" }, ResponseCode.Success, HttpStatusCode.OK);
                }
                else if (request.actionTaken == "reject")
                {
                    IPGProvider provider = _dbContext.IPGProviders.Where(x => x.provider_bank_code == newCurrencyDetails.provider_bank_code).First();
                    provider.locked = 0;

                    ChangeRequest changeRequestObj = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestObj.auth_action = AuthActions.REJECTED;
                    changeRequestObj.authenticated_by = request.Auth.Username;

                    await _dbContext.SaveChangesAsync();

                    string emailBody = $"Currency records were {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : Provider - {newCurrencyDetails.provider_bank_code}";
                    await _ActivityLog.Info(ActivityTypes.REJECT, emailBody, request.Auth.Username);
                    return BaseResponse.GenerateResponse(new { message = "Request rejected successfully" }, ResponseCode.Success, HttpStatusCode.OK);
                }
                // Any actionTaken other than "approve" or "reject" leaves the request pending and
                // the provider locked.
                return BaseResponse.GenerateResponse(new { message = "Unrecognized action" }, ResponseCode.ActionNotRecognized, HttpStatusCode.UnprocessableEntity);
            }
            return BaseResponse.GenerateResponse(new { message = "Change request not found" }, ResponseCode.ChangeRequestInvalid, HttpStatusCode.UnprocessableEntity);
        }
    }
}
