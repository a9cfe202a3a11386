/*
 * Wraps the DirectPay IPG client for mobile card management. Each public method loads the
 * MobileUser it needs from the database context, calls one DPIPGService operation and turns the
 * statusCode/data pair into a BaseResponse. A 200 status forwards the gateway data unchanged, and
 * any other status casts data to ErrorData and returns only its message. Adding a card takes two
 * calls: GetAddCardPayload puts the user id into the callback URL, and AddCardCallback later
 * receives that id with the gateway's encoded result and stores the wallet id. GetCardList and
 * KycService's wallet clearing then depend on that stored wallet id.
 */
using System;
using System.Collections.Generic;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Backend;
using DirectPay.IPG;
using DirectPay.IPG.Models;
using Logger_.NET_;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using Newtonsoft.Json;
using System.Threading.Tasks;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;

namespace WelreRix.Services.Mobile
{
    class IPGService : IIPGService
    {
        IApplicationDBContext _dbContext;
        DPIPGService _DPIPGService;
        ISequenceGenerator _sequenceGenerator;
        Log _log;
        public IPGService(IApplicationDBContext dBContext, DPIPGService dpIPGService, ISequenceGenerator sequenceGenerator, Log log)
        {
            this._dbContext = dBContext;
            this._DPIPGService = dpIPGService;
            this._sequenceGenerator = sequenceGenerator;
            this._log = log;
        }

        /// <summary>
        /// Builds the gateway payload that starts card registration for the user identified by
        /// request.Auth. Each call draws a fresh CARD_SEQUENCE value, so every payload gets its own
        /// sequence number.
        /// </summary>
        public async Task<BaseResponse> GetAddCardPayload(BaseRequest request)
        {
            var user = _dbContext.MobileUsers.Find(request.Auth!.Id!)!;

            var seq = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CARD_SEQUENCE);

            InitialAddCardData addCardData = new()
            {
                callback_url = AppSettings.IPGConfiguration.CallbackURL + "/" + user.id.ToString(),
                first_name = user.first_name,
                last_name = user.last_name,
                email = user.email,
                phone = "+" + user.dial_code + user.phone_no,
                sequence_no = SequenceGenerator.SequencePrefixes.CARD + seq.ToString()
            };
            var dpRes = _DPIPGService.GetAddCardPayload(addCardData);
            // A non-200 reply is expected to carry ErrorData, and the gateway's own status code is
            // reused as the HTTP status of the response.
            if (dpRes.statusCode == 200)
                return await BaseResponse.GenerateResponseAsync(dpRes.data, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
            else
                return await BaseResponse.GenerateResponseAsync(new { Message = ((ErrorData)dpRes.data).message }, ResponseCode.RC_ERROR0001, (System.Net.HttpStatusCode)dpRes.statusCode);
        }

        /// <summary>
        /// Lists the saved cards of the authenticated user through the wallet id that
        /// AddCardCallback stored.
        /// </summary>
        public async Task<BaseResponse> GetCardList(BaseRequest request)
        {
            var user = _dbContext.MobileUsers.Find(request.Auth!.Id!)!;
            // With no wallet yet, the response keeps HTTP 200 but carries RC_ERROR0001 with an
            // empty WalletId and card list, so a client can show "no cards" instead of a failure.
            if (string.IsNullOrEmpty(user.wallet_id))
            {
                _log.Info(nameof(GetCardList), "User does not own a WalletID");
                return await BaseResponse.GenerateResponseAsync(new { WalletId = "", CardList = new List<object>() }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.OK);
            }
            var dpRes = _DPIPGService.GetCardList(user.wallet_id);
            // Gateway failures map to 422 with RC_ERROR0002, unlike GetAddCardPayload, which
            // passes the gateway status through.
            if (dpRes.statusCode == 200)
                return await BaseResponse.GenerateResponseAsync(dpRes.data, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
            else
                return await BaseResponse.GenerateResponseAsync(new { Message = ((ErrorData)dpRes.data).message }, ResponseCode.RC_ERROR0002, System.Net.HttpStatusCode.UnprocessableEntity);
        }

        /// <summary>
        /// Works like GetCardList, but the user is found by request.merchant_id rather than the
        /// caller's auth id, so one user's cards can be fetched on behalf of another.
        /// </summary>
        public async Task<BaseResponse> GetUsersCardList(GetUserCardListRequest request)
        {
            var user = _dbContext.MobileUsers.Find(request.merchant_id)!;

            if (string.IsNullOrEmpty(user.wallet_id))
            {
                _log.Info(nameof(GetCardList), "User does not own a WalletID");
                return await BaseResponse.GenerateResponseAsync(new { WalletId = "", CardList = new List<object>() }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.OK);
            }
            var dpRes = _DPIPGService.GetCardList(user.wallet_id);
            if (dpRes.statusCode == 200)
                return await BaseResponse.GenerateResponseAsync(dpRes.data, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
            else
                return await BaseResponse.GenerateResponseAsync(new { Message = ((ErrorData)dpRes.data).message }, ResponseCode.RC_ERROR0002, System.Net.HttpStatusCode.UnprocessableEntity);
        }

        public async Task<BaseResponse> AddCardCallback(long user_id, string data)
        {
            this._log.Info("Add-Card Callback Response", data, true);
            // The callback body is Base64 text wrapping the JSON of an AddCardServerResponse, so
            // it is decoded before deserializing.
            var res = JsonConvert.DeserializeObject<AddCardServerResponse>(SupportUtils.Base64Decode(data))!;
            // Only status 200 records the wallet id. Other statuses leave the user unchanged, yet
            // the reply is Success in both cases.
            if (res.status == 200)
            {
                var user = _dbContext.MobileUsers.Find(user_id)!;
                user.wallet_id = res.walletId;
                await _dbContext.SaveChangesAsync();
            }
            return BaseResponse.GenerateResponse(new { Message = "Success" }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Deletes one card by its id straight at the gateway, with no user lookup.
        /// </summary>
        public async Task<BaseResponse> DeleteCard(WelreRix.Requests.Mobile.DeleteCardRequest request)
        {
            var dpRes = _DPIPGService.DeleteCard(request.CardId);
            if (dpRes.statusCode == 200)
                return await BaseResponse.GenerateResponseAsync(dpRes.data , ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
            else
                return await BaseResponse.GenerateResponseAsync(new { Message = ((ErrorData)dpRes.data).message }, ResponseCode.RC_ERROR0002, System.Net.HttpStatusCode.UnprocessableEntity);
        }

        /// <summary>
        /// Deletes every card in a wallet. KycService calls it after identity or contact fields
        /// change.
        /// </summary>
        public async Task<BaseResponse> ClearWallet(Requests.Mobile.ClearWalletRequest request)
        {
            string start = "==== Clear Wallet - START ====";
            string end = "==== Clear Wallet - END ====";

            this._log.Info(this.ToString(), start);
            // An empty wallet id gives a 422 response instead of an exception, so callers passing
            // a user without a wallet get a handled reply.
            if (string.IsNullOrEmpty(request.WalletId))
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Empty wallet id" }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            try
            {
                var dpRes = _DPIPGService.GetCardList(request.WalletId);
                // If the card list call fails, no card is deleted, but the method still reports
                // success.
                if (dpRes.statusCode == 200)
                {
                    SuccessCardListData cardListData = (SuccessCardListData)dpRes.data;
                    foreach (CardData card in cardListData.card_list)
                    {
                        // The delete replies are not read, so the success message means only that
                        // every listed card got a delete call.
                        _DPIPGService.DeleteCard(card.card_id);
                    }
                }
                _log.Info(this.ToString(), end);
                return await BaseResponse.GenerateResponseAsync(new { Message = "Cards deleted successfully" }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Exceptions from the gateway calls or the cast are logged and returned as a 500
                // with RC_ERROR0004 and the exception message. The END marker is logged on both
                // paths.
                _log.Error(this.ToString(), e);
                _log.Info(this.ToString(), end);
                return await BaseResponse.GenerateResponseAsync(new { Message = e.Message }, ResponseCode.RC_ERROR0004, System.Net.HttpStatusCode.InternalServerError);
            }
        }
    }
    
}
