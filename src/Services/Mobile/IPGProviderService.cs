/*
 * Serves payment gateway providers to two audiences. GetAllProviders and GetProviderCurrencies
 * build customer-facing lists. The first lists enabled providers that support a currency, each
 * with a charge and estimated amount from the commission engine. The second lists the distinct
 * currencies with their min and max limits. List, EnableDisable and Approval run a maker-checker
 * flow for a provider's disabled flag. EnableDisable locks the provider and stores the requested
 * flag as JSON in a pending ChangeRequest; Approval later copies that flag onto the stored
 * provider or discards it, clearing the lock either way.
 */
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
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
    internal class IPGProviderService : IIPGProviderService
    {
        private IActivityLogService _ActivityLog;
        private ICommissionEngine _commissionEngine;
        private IApplicationDBContext _dbContext;
        private Log _log;
        /// <summary>
        /// Tags the change requests this service creates and filters those it reads, keeping them
        /// apart from other modules' requests.
        /// </summary>
        private readonly string _Module = BackendModules.IPG_PROVIDER;

        public IPGProviderService(IActivityLogService activityLog,
            ICommissionEngine commissionEngine,
            IApplicationDBContext dBContext,
            Log log)
        {
            _ActivityLog = activityLog;
            _commissionEngine = commissionEngine;
            _dbContext = dBContext;
            _log = log;
        }

        public async Task<BaseResponse> GetAllProviders(IPGProviderGetAllRequest request)
        {
            List<object> providerList = new List<object>();
            // Currency rows are looked up under USD when LKR is asked for, while the commission
            // engine below still receives the caller's original code; for example a request in LKR
            // lists providers with an enabled USD row and prices the amount as LKR.
            string currencyCode = request.CurrencyCode == "LKR" ? "USD": request.CurrencyCode;

            // Providers are dropped here when disabled, and again below when they have no enabled
            // row for the currency, so such providers do not appear in the list at all.
            List<IPGProvider> iPGProviders = _dbContext.IPGProviders.Where(x => x.disabled == 0).ToList();
            foreach (IPGProvider provider in iPGProviders)
            {
                IPGCurrency currency = _dbContext.IPGCurrencies
                    .Where(x => x.provider_bank_code == provider.provider_bank_code)
                    .Where(x => x.currency_code == currencyCode)
                    .Where(x => x.disabled == 0)
                    .FirstOrDefault();
                if (currency != null)
                {
                    // The commission engine is awaited once per qualifying provider, one after
                    // another; the transaction type and card brand are fixed here rather than
                    // taken from the request.
                    CEFTFinalCommisionDeductionData cofig = await _commissionEngine.CEFTCommissionDeduction(
                        new CEFTInitialCommisionDeductionData
                        {
                            amount = request.Amount,
                            currency = request.CurrencyCode,
                            tran_type = CEFTTransactionTypes.SCHEDULED,
                            cardBrand = "MASTERCARD",
                            providerBankCode = provider.provider_bank_code
                        }
                    ,true);

                    providerList.Add(new
                    {
                        id = provider.id,
                        provider_bank_code = provider.provider_bank_code,
                        provider_bank_name = provider.provider_bank_name,
                        image = "/Images/Bank/" + provider.provider_bank_code + ".jpg",
                        currency = currency,
                        charge = cofig.charge_amount,
                        estimated_amount = cofig.beneficiary_received_amount_lkr
                    });

                }
            }

            return await BaseResponse.GenerateResponseAsync(new { providerList = providerList }, ResponseCode.Success, HttpStatusCode.OK);
        }

        public async Task<BaseResponse> GetProviderCurrencies()
        {
            List<object> ls = new List<object>();
            // Distinct is run by the database over the code and limits, so rows that hold the
            // same code and limits come back once. Rows from every provider are read here,
            // whether enabled or disabled.
            List<string[]> ipgCurrency = _dbContext.IPGCurrencies.Select(x => new string[] { x.currency_code, x.min_value.ToString(), x.max_value.ToString() }).Distinct().ToList();
            // All Currency rows are loaded once, so the loop below matches codes in memory instead
            // of querying once per currency.
            List<Currency> currencies = _dbContext.Currencies.ToList();
            // One entry is produced per distinct code and limit pair, so a code held by two
            // providers with different limits appears twice, each with its own min and max.
            foreach (string[] item in ipgCurrency)
            {
                // First throws when a gateway currency code has no Currency row, and this method
                // has no catch.
                Currency obj = currencies.Where(x => x.code == item[0]).First();
                ls.Add(new
                {
                    Id = obj.Id,
                    symbol = obj.symbol,
                    name = obj.name,
                    symbol_native = obj.symbol_native,
                    decimal_digits = obj.decimal_digits,
                    rounding = obj.rounding,
                    code = obj.code,
                    name_plural = obj.name_plural,
                    min = double.Parse(item[1]),
                    max = double.Parse(item[2])
                });
            }

            return await BaseResponse.GenerateResponseAsync(new { Currencies = ls }, ResponseCode.Success, HttpStatusCode.OK);
        }

        public async Task<BaseResponse> List(BaseRequest request)
        {
            // Unlike GetAllProviders, this admin list includes disabled and locked providers.
            List<IPGProvider> providers = _dbContext.IPGProviders.ToList();

            List<ChangeRequest> changeRequests;
            // Super admins see every pending provider request, while others see only those raised
            // by someone else, matching the rule Approval enforces.
            if (request.Auth.IsSuperAdmin())
            {
                changeRequests = _dbContext.ChangeRequests.Where(cr => cr.type == _Module).Where(cr => cr.auth_action == AuthActions.PENDING).ToList();
            }
            else
            {
                changeRequests = _dbContext.ChangeRequests.Where(cr => cr.type == _Module).Where(cr => cr.auth_action == AuthActions.PENDING).Where(cr => cr.requested_by != request.Auth.Username).ToList();
            }

            // The view is recorded in the activity log before the response is returned.
            await _ActivityLog.Info(ActivityTypes.VIEW, "view IPG Provider list", request.Auth.Username);

            return new IPGProviderListResponse(providers, changeRequests, ResponseCode.Success, HttpStatusCode.OK);
        }

        public async Task<BaseResponse> EnableDisable(IPGProviderEnableDisableRequest request)
        {
            try
            {
                IPGProvider provider = new IPGProvider();

                // Find returns null for an unknown id, so the next assignment throws and the catch
                // turns it into a 500 response.
                provider = _dbContext.IPGProviders.Find(request.Id);
                provider.locked = 1;
                // The lock is written by its own save, ahead of the change request.
                await _dbContext.SaveChangesAsync();

                // The clone is taken after locked was set, so both snapshots record locked as 1.
                // The disabled value is then changed only on a second, untracked clone.
                IPGProvider providerOG = (IPGProvider)provider.Clone();

                // The stored provider keeps its disabled flag until Approval applies new_record.
                provider = (IPGProvider)provider.Clone();
                provider.disabled = request.Disable ? 1 : 0;

                // new_record carries the requested disabled value; Approval reads only its id and
                // disabled fields.
                ChangeRequest changeRequest = new ChangeRequest
                {
                    type = _Module,
                    pending_action = PendingActions.UPDATE,
                    auth_action = AuthActions.PENDING,
                    original_record = JsonConvert.SerializeObject(providerOG),
                    new_record = JsonConvert.SerializeObject(provider),
                    requested_branch_code = request.Auth.Branch,
                    requested_by = request.Auth.Username
                };

                _dbContext.ChangeRequests.Add(changeRequest);
                // Saves the new change request only.
                await _dbContext.SaveChangesAsync();
                _log.Info("DisableIPGProvider", "Sent for approval", false);
                await _ActivityLog.Warning(ActivityTypes.UPDATE, "IPG Provider disable request : bank code - " + provider.provider_bank_code, request.Auth.Username);
                return BaseResponse.GenerateResponse(new { message = "IPG provider sent for approval" }, ResponseCode.Success, HttpStatusCode.OK);
            }
            catch (System.Exception ex)
            {
                _log.Info("Exception", ex, false);
                return BaseResponse.GenerateResponse(new { message = ex.Message }, ResponseCode.ExceptionOccured, HttpStatusCode.InternalServerError);
            }
        }

        public async Task<BaseResponse> Approval(ApprovalRequest request)
        {
            // The type check keeps a request id from another module from being applied to a
            // provider.
            ChangeRequest changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

            // This runs before the pending check, so a non-super-admin who raised the request is
            // refused even after it has been decided.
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
                // new_record holds the provider clone from EnableDisable, so its id and disabled
                // value identify the row to change and the flag to apply.
                IPGProvider provider = JsonConvert.DeserializeObject<IPGProvider>(changeRequest.new_record);



                if (request.actionTaken == "approve")
                {

                    // Only UPDATE requests can be approved; any other pending action is refused,
                    // and the request stays pending with nothing changed.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        // Only disabled and locked are written back; the rest of the deserialized
                        // provider is ignored, so other columns keep their stored values.
                        IPGProvider iPGProvider = _dbContext.IPGProviders.Find(provider.id);

                        iPGProvider.disabled = provider.disabled;
                        iPGProvider.locked = 0;

                        ChangeRequest changeRequestObj = _dbContext.ChangeRequests.Find(changeRequest.id);
                        changeRequestObj.auth_action = AuthActions.APPROVED;
                        changeRequestObj.authenticated_by = request.Auth.Username;

                        await _dbContext.SaveChangesAsync();

                        string emailBody = $"A IPGProvider with pending action {changeRequest.pending_action}, {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : bank code - {provider.provider_bank_code}";
                        await _ActivityLog.Info(ActivityTypes.APPROVE, emailBody, request.Auth.Username);

                        return BaseResponse.GenerateResponse(new { message = "Request approved successfully" }, ResponseCode.Success, HttpStatusCode.OK);
                    }
                    else
                    {
                        return BaseResponse.GenerateResponse(new { message = "Invalid change request type" }, ResponseCode.ActionNotRecognized, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (request.actionTaken == "reject")
                {


                    // The request is marked rejected whatever its pending action, but the provider
                    // is unlocked only for UPDATE requests.
                    ChangeRequest changeRequestObj = _dbContext.ChangeRequests.Find(changeRequest.id);
                    changeRequestObj.auth_action = AuthActions.REJECTED;
                    changeRequestObj.authenticated_by = request.Auth.Username;
                    // A rejection only clears the lock; the disabled value was never written.
                    if (changeRequest.pending_action == PendingActions.UPDATE)
                    {
                        IPGProvider iPGProvider = _dbContext.IPGProviders.Find(provider.id);
                        iPGProvider.locked = 0;
                    }

                    await _dbContext.SaveChangesAsync();

                    string emailBody = $"a IPGProvider with pending action {changeRequest.pending_action}, {(request.actionTaken == "approve" ? "approved" : "rejected")} successfully : bank code - {provider.provider_bank_code}";
                    await _ActivityLog.Info(ActivityTypes.REJECT, emailBody, request.Auth.Username);
                    return BaseResponse.GenerateResponse(new { message = "Request rejected successfully" }, ResponseCode.Success, HttpStatusCode.OK);
                }
                // Any other actionTaken leaves the request pending and the provider locked.
                return BaseResponse.GenerateResponse(new { message = "Unrecognized action" }, ResponseCode.ActionNotRecognized, HttpStatusCode.UnprocessableEntity);
            }
            return BaseResponse.GenerateResponse(new { message = "Change request not found" }, ResponseCode.ActionNotRecognized, HttpStatusCode.UnprocessableEntity);
        }
    }
}
