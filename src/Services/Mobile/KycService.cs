/*
 * Keeps a user's KYC record and the review requests attached to it. A Kyc row holds the user's
 * current data and overall status, and kyc_request_id points to its latest KycRequest. Users put
 * data into that request through CreateKycRequest and ReSubmitData, and reviewers list records
 * with GetAllKycs and rule on them with UpdateKycStatus. A ruling copies the approval flags into
 * the Kyc, writes the approved fields onto the MobileUser, opens a new request while anything
 * stays pending and mails the user the outcome. Approved changes to dial code, phone, UID or email
 * also clear the user's IPG wallet through IIPGService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Backend;
using Email;
using Logger_.NET_;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using ApplicationCore.Common.Utils;
using System.Threading.Tasks;

namespace WelreRix.Services.Mobile
{
    public class KycService : IKycService
    {
        private IActivityLogService _ActivityLog;
        private readonly IApplicationDBContext _dbContext;
        private readonly IWebHostEnvironment _hostEnvironment;
        private readonly IIPGService _IPGService;
        private EmailManagerService _emailManager;
        private readonly Log _log;

        public KycService(IActivityLogService activityLog, IApplicationDBContext dBContext, IWebHostEnvironment hostEnvironment, IIPGService ipgService, EmailManagerService emailManager, Log log)
        {
            _ActivityLog = activityLog;
            _dbContext = dBContext;
            _hostEnvironment = hostEnvironment;
            _IPGService = ipgService;
            _emailManager = emailManager;
            _log = log;
        }

        /// <summary>
        /// Opens a review request for request.UserId. It creates the Kyc on first use, and for an
        /// existing Kyc it starts a fresh round.
        /// </summary>
        public async Task<BaseResponse> CreateKycRequest(KycCreateRequest request)
        {
            KycRequest kycRequest = new KycRequest();

            Kyc kyc = _dbContext.Kycs.Where(x => x.user_table_id == request.UserId).FirstOrDefault();
            // On first use the Kyc is saved at once so that kyc.id exists before the request
            // refers to it. The first request is marked submitted and holds the supplied data, so
            // it is ready for review straight away.
            if (kyc == null)
            {
                kyc = new Kyc();
                kyc.user_table_id = request.UserId;
                kyc.data = request.KycData;
                kyc.status = kyc.data.GetCurrentStatus();
                _dbContext.Kycs.Add(kyc);
                await _dbContext.SaveChangesAsync();

                kycRequest.resubmited_data = kyc.data;
                kycRequest.is_submitted = true;
                kycRequest.kyc_type = KycType.ORIGINAL;
            }
            else if (kyc.status == KycStatus.APPROVED && request.KycData.GetCurrentStatus() == KycStatus.APPROVED)
            {
                return BaseResponse.GenerateResponse(new { Message = "At least one field should be rejected to create a new Kyc request" }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            kyc.data.SetApproveStatusFromData(request.KycData); // there may be still some approved data because of previous upates so make those ones approved back again
            kyc.status = kyc.data.GetCurrentStatus(); // update the status after updationg handled apporve status

            // start creating a new kyc request
            kycRequest.kyc_table_id = kyc.id;
            kycRequest.kyc_type = KycType.ORIGINAL;
            // The request keeps a Copy of the Kyc data, taken with the web root path, as its
            // starting point.
            kycRequest.initial_data = kyc.data.Copy(_hostEnvironment.WebRootPath, true);

            // Saving the request first gives it the id that the Kyc then stores as its current
            // request. The second save persists that pointer; without it, ReSubmitData and
            // GetUserKycStatus would keep reading the previous request.
            _dbContext.KycRequests.Add(kycRequest);
            await _dbContext.SaveChangesAsync();

            kyc.kyc_request_id = kycRequest.id;
            await _dbContext.SaveChangesAsync();

            return BaseResponse.GenerateResponse(new { Message = "Kyc request created" }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Lets the authenticated user put corrected data into the open request that
        /// CreateKycRequest made.
        /// </summary>
        public async Task<BaseResponse> ReSubmitData(KycReSubmitRequest request)
        {
            Kyc kyc = _dbContext.Kycs.Where(x => x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (kyc.status == KycStatus.APPROVED)
            {
                return BaseResponse.GenerateResponse(new { Message = "Kyc has been already approved" }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            KycRequest kycRequest = _dbContext.KycRequests.Find(kyc.kyc_request_id);
            // A request accepts one submission. After is_submitted is set, more data must wait for
            // a reviewer's ruling and a new request.
            if (kycRequest.is_submitted)
            {
                return BaseResponse.GenerateResponse(new { Message = "Kyc has been already submitted" }, ResponseCode.RC_ERROR0002, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            // SaveFromData builds the submitted data from the incoming fields and the stored
            // kyc.data, using the web root path. Reviewers see the result in GetAllKycs.
            kycRequest.resubmited_data = request.KycData.SaveFromData(kyc.data, _hostEnvironment.WebRootPath);
            kycRequest.is_submitted = true;

            await _dbContext.SaveChangesAsync();

            return BaseResponse.GenerateResponse(new { Message = "Data re-submitted successfully" }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists KYC records for reviewers, filtered by user, by status, by both or by neither, and
        /// capped at FetchCount.
        /// </summary>
        public async Task<BaseResponse> GetAllKycs(GetAllKycsRequest request)
        {
            List<Kyc> kycs;
            if (!string.IsNullOrEmpty(request.UID) && !string.IsNullOrEmpty(request.KycStatus))
            {
                // UID is matched against both the uid and nic columns, so a search by NIC number
                // finds the same user.
                MobileUser user = _dbContext.MobileUsers.Where(x => x.uid == request.UID || x.nic == request.UID).FirstOrDefault();
                // An unknown user maps to -1, so the Kyc query matches no row for that user
                // instead of falling back to every record.
                long userId = user == null ? -1 : user.id;

                // Take(FetchCount) caps the list with no ordering or offset.
                kycs = _dbContext.Kycs.Where(x => x.user_table_id == userId && x.status == request.KycStatus).Take(request.FetchCount).ToList();
            }
            else if (!string.IsNullOrEmpty(request.UID))
            {
                MobileUser user = _dbContext.MobileUsers.Where(x => x.uid == request.UID || x.nic == request.UID).FirstOrDefault();
                long userId = user == null ? -1 : user.id;

                kycs = _dbContext.Kycs.Where(x => x.user_table_id == userId).Take(request.FetchCount).ToList();
            }
            else if (!string.IsNullOrEmpty(request.KycStatus))
            {
                kycs = _dbContext.Kycs.Where(x => x.status == request.KycStatus).Take(request.FetchCount).ToList();
            }
            else
            {
                kycs = _dbContext.Kycs.Take(request.FetchCount).ToList();
            }

            List<CustomKyc> customKycList = new List<CustomKyc>();
            foreach (Kyc kyc in kycs)
            {
                CustomKyc customKyc = new CustomKyc();
                customKyc.kycId = kyc.id;
                customKyc.userId = kyc.user_table_id;
                customKyc.currentData = kyc.data;
                // The name, phone, UID and email columns come from the current Kyc data, not from
                // the MobileUser row.
                customKyc.first_name = kyc.data.FirstName.value;
                customKyc.last_name = kyc.data.LastName.value;
                customKyc.dial_code = kyc.data.DialCode.value;
                customKyc.phone_no = kyc.data.PhoneNo.value;
                customKyc.uid_type = kyc.data.UIDType.value;
                customKyc.uid = kyc.data.UID.value;
                customKyc.nic = kyc.data.NIC.value;
                customKyc.email = kyc.data.Email.value;
                customKyc.created_at = kyc.created_at;
                customKyc.updated_at = kyc.updated_at;

                // Only pending records load their request so that the data awaiting review is
                // shown. For other records, submittedData stays unset.
                if (kyc.status == KycStatus.PENDING)
                {
                    KycRequest kycRequest = _dbContext.KycRequests.Find(kyc.kyc_request_id);
                    customKyc.submittedData = kycRequest.resubmited_data;
                }
                customKyc.status = kyc.status;

                customKycList.Add(customKyc);
            }

            return await BaseResponse.GenerateResponseAsync(new
            {
                Kycs = customKycList
            }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Applies a reviewer's decision on the submitted data of a Kyc's current request.
        /// </summary>
        public async Task<BaseResponse> UpdateKycStatus(UpdateKycStatusRequest request)
        {
            Kyc kyc = _dbContext.Kycs.Find(request.KycId);
            if (kyc.status == KycStatus.APPROVED)
            {
                return BaseResponse.GenerateResponse(new { Message = "Kyc has been already approved" }, ResponseCode.RC_ERROR0001, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            KycRequest kycRequest = _dbContext.KycRequests.Find(kyc.kyc_request_id);

            // The reviewer's approval flags are set on the request's submitted data. A Copy of
            // that data is then merged into kyc.data, and the overall status is recomputed from
            // it.
            kycRequest.resubmited_data.SetApproveStatusFromData(request.KycData);

            KycData updatedData = kycRequest.resubmited_data.Copy(null, false);
            kyc.data.UpdateKycStatus(updatedData, _hostEnvironment.WebRootPath);
            kyc.status = kyc.data.GetCurrentStatus();

            // The save happens before UpdateUser, which changes the same user's row and saves
            // again.
            await _dbContext.SaveChangesAsync();

            // UpdateUser runs on every ruling, but only approved fields reach the MobileUser.
            await UpdateUser(kyc.data, kyc.user_table_id);
            // If any field is still pending, a fresh request is opened with the current data so
            // the user can resubmit. CreateKycRequest finds the existing Kyc and passes its
            // approval check because the status is PENDING.
            if (kyc.status == KycStatus.PENDING)
            {
                await CreateKycRequest(new KycCreateRequest
                {
                    UserId = kyc.user_table_id,
                    KycData = kyc.data,
                    Auth = request.Auth
                });
            }

            // Any status other than APPROVED, PENDING included, sends the rejection mail.
            if (kyc.status == KycStatus.APPROVED)
                SendKycApprovalMail(kyc.user_table_id);
            else
                SendKycRejectMail(kyc.user_table_id);

            return BaseResponse.GenerateResponse(new { Message = "KYC updated successfully" }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// First() throws when the user has no Kyc. A missing request falls back to not submitted
        /// and ORIGINAL.
        /// </summary>
        public async Task<BaseResponse> GetUserKycStatus(BaseRequest request)
        {
            Kyc kyc = _dbContext.Kycs.Where(x => x.user_table_id == request.Auth.Id).First();
            KycRequest kycRequest = _dbContext.KycRequests.Find(kyc.kyc_request_id);
            MobileUser user = _dbContext.MobileUsers.Find(kyc.user_table_id);

            return await BaseResponse.GenerateResponseAsync(new
            {
                KycStatus = kyc.status,
                IsSubmitted = kycRequest == null ? false : kycRequest.is_submitted,
                KycData = kyc.data,
                KycType = kycRequest == null ? KycType.ORIGINAL : kycRequest.kyc_type,
                RemainingTxnLimit = user.remaining_tran_count
            }, ResponseCode.RC_OK0000, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Mail failures, including a user that isn't found, are caught and logged, so a saved
        /// ruling still returns success.
        /// </summary>
        private void SendKycApprovalMail(long userId)
        {
            try
            {
                MobileUser user = _dbContext.MobileUsers.Find(userId);

                string subject = "KYC Approval";
                string message = EmailProvider.KycApproveEmail(new EmailProvider.KycApproveContent
                {
                    username = user.username,
                    customer_name = user.first_name + " " + user.last_name
                });

                _emailManager.SendEmail(user.email, subject, message);
            }
            catch (Exception e)
            {
                this._log.Error("Send Bank Mail Exception", e);
            }
        }

        private void SendKycRejectMail(long userId)
        {
            try
            {
                MobileUser user = _dbContext.MobileUsers.Find(userId);

                string subject = "KYC Rejection";
                string message = EmailProvider.KycRejectEmail(new EmailProvider.KycRejectContent
                {
                    customer_name = user.first_name + " " + user.last_name
                });

                _emailManager.SendEmail(user.email, subject, message);
            }
            catch (Exception e)
            {
                this._log.Error("Send Kyc Mail Exception", e);
            }
        }

        /// <summary>
        /// Copies each approved KYC field onto the MobileUser and clears the wallet when a contact
        /// or identity field changes.
        /// </summary>
        private async Task UpdateUser(KycData data, long userId)
        {
            // Tracks whether an approved dial code, phone number, UID or email differs from the
            // stored value.
            bool uniqueFieldsChanged = false;

            MobileUser mobileUser = _dbContext.MobileUsers.Find(userId);
            if (data.FirstName.approved)
            {
                mobileUser.first_name = data.FirstName.value;
            }
            if (data.LastName.approved)
            {
                mobileUser.last_name = data.LastName.value;
            }
            if (data.DialCode.approved)
            {
                // The first check assigns the flag while it is still false, and later checks OR
                // into it, so one change anywhere keeps it true. For example, a changed phone with
                // the same email gives true.
                uniqueFieldsChanged = mobileUser.dial_code != data.DialCode.value;
                mobileUser.dial_code = data.DialCode.value;
            }
            if (data.PhoneNo.approved)
            {
                uniqueFieldsChanged |= mobileUser.phone_no != data.PhoneNo.value;
                mobileUser.phone_no = data.PhoneNo.value;
            }
            if (data.UIDType.approved)
            {
                mobileUser.uid_type = data.UIDType.value;
            }
            if (data.UID.approved)
            {
                uniqueFieldsChanged |= mobileUser.uid != data.UID.value;
                mobileUser.uid = data.UID.value;
            }
            if (data.NIC.approved)
            {
                mobileUser.nic = data.NIC.value;
            }
            if (data.Email.approved)
            {
                uniqueFieldsChanged |= mobileUser.email != data.Email.value;
                mobileUser.email = data.Email.value;
                // An approved email also becomes the username.
                mobileUser.username = data.Email.value;
            }
            if (data.AddressLine1.approved)
            {
                mobileUser.address_line1 = data.AddressLine1.value;
            }
            if (data.AddressLine2.approved)
            {
                mobileUser.address_line2 = data.AddressLine2.value;
            }
            if (data.City.approved)
            {
                mobileUser.city = data.City.value;
            }
            if (data.Country.approved)
            {
                mobileUser.country = data.Country.value;
            }
            if (data.UserImage.approved)
            {
                mobileUser.user_image = data.UserImage.value;
            }
            if (data.Image1.approved)
            {
                mobileUser.image1 = data.Image1.value;
            }
            if (data.Image2.approved)
            {
                mobileUser.image2 = data.Image2.value;
            }
            if (data.Image3.approved)
            {
                mobileUser.image3 = data.Image3.value;
            }

            // User data is saved before the wallet is cleared. ClearWallet reports an empty wallet
            // id as an error response rather than throwing, and its result is not used here.
            await _dbContext.SaveChangesAsync();

            // Every card in the user's wallet is removed when one of the tracked fields changed.
            // For example, an approved phone change from "771234567" to "772345678" clears the
            // wallet.
            if (uniqueFieldsChanged)
                await _IPGService.ClearWallet(new ClearWalletRequest { WalletId = mobileUser.wallet_id });
        }
    }
}
