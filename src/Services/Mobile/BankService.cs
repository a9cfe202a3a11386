/*
 * Manages bank records through an approval flow: Create and Edit do not apply the requested values
 * to the Banks table but store a pending ChangeRequest holding the proposed bank serialized as
 * JSON, and Approval later applies or discards it. Edit sets the bank's locked flag so a second
 * update cannot be queued for that bank, and Approval clears the flag when an update is approved
 * or rejected. List returns every bank together with the pending bank change requests, hiding a
 * non-super-admin's own requests. GetAllBanks returns only enabled, undeleted banks. Uploaded
 * logos are written to a temp image folder under the web root, named after the bank code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;

using Newtonsoft.Json;

using Logger_.NET_;

using WelreRix.Services.Backend;
using WelreRix.Persistance;
using WelreRix.Models.Mobile;
using WelreRix.Models.Backend;
using WelreRix.Requests.Backend;

using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;

namespace WelreRix.Services.Mobile
{
	internal class BankService : IBankService
	{
		/// <summary>
		/// Type tag stamped on each change request this service writes; Approval filters on it, so
		/// ids of other modules' requests come back as not found.
		/// </summary>
		private readonly string _Module = BackendModules.BANK;

		IActivityLogService _ActivityLog;
		IApplicationDBContext _dbContext;
		IWebHostEnvironment _hostingEnvironment;
		Logger_.NET_.Log _log;

		public BankService(
			IActivityLogService activityLog,
			IApplicationDBContext dBContext,
			IWebHostEnvironment hostingEnvironment,
			Logger_.NET_.Log log
		)
		{
			_ActivityLog = activityLog;
			_dbContext = dBContext;
			_hostingEnvironment = hostingEnvironment;
			_log = log;
		}

		/// <summary>
		/// Only banks whose disabled and deleted flags are both 0 are returned; the query itself
		/// runs synchronously through ToList before the response is built.
		/// </summary>
		public async Task<BaseResponse> GetAllBanks(
			BaseRequest request
		)
		{
			return await BaseResponse.GenerateResponseAsync(
				new
				{
					banks = _dbContext.Banks
						.Where(x => x.disabled == 0)
						.Where(x => x.deleted == 0).ToList()
				},
				ResponseCode.SUCCESS,
				System.Net.HttpStatusCode.OK
			);
		}

		/// <summary>
		/// Banks are returned unfiltered, including disabled and deleted ones, alongside the
		/// pending bank change requests.
		/// </summary>
		public async Task<BaseResponse> List(BaseRequest request)
		{
			List<Bank> banks = _dbContext.Banks
				.ToList();
			List<ChangeRequest> changeRequests;

			// A super admin sees all pending requests; any other user sees only requests raised by
			// someone else, matching Approval, which refuses to let a non-super-admin act on their
			// own request.
			if (request.Auth.IsSuperAdmin())
			{
				changeRequests = _dbContext.ChangeRequests
				.Where(cr => cr.type == BackendModules.BANK)
				.Where(cr => cr.auth_action == AuthActions.PENDING)
				.ToList();
			}
			else
			{
				changeRequests = _dbContext.ChangeRequests
					.Where(cr => cr.type == BackendModules.BANK)
					.Where(cr => cr.auth_action == AuthActions.PENDING)
					.Where(cr => cr.requested_by != request.Auth.Username)
					.ToList();
			}

			BankListResponse response = new BankListResponse(banks, changeRequests, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);

			await _ActivityLog.Info(ActivityTypes.VIEW, "view bankes list", request.Auth.Username);
			
			return response;
		}
		
		/// <summary>
		/// Validates the bank code against existing banks and pending requests, writes the logo,
		/// then queues a CREATE change request; the bank row itself is only added when Approval
		/// approves it.
		/// </summary>
		public async Task<BaseResponse> Create(BankCreateRequest request)
		{
			try
			{
				Bank bank = new Bank();
				bank.bank_code = request.bank_code;
				bank.bank_name = request.bank_name;
				bank.disabled = request.disabled;

				// save base64 string logo as image to filesystem and return the file name back
				string logoFileBase = _hostingEnvironment.WebRootPath;
				string logoFileLocation = "Images/Bank/Temp";
				// For bank code "ABC" the logo is written as "ABC.jpg" inside Images/Bank/Temp
				// under the web root.
				string logoFileName = request.bank_code + ".jpg";

				// Check for existing bank
				if (_dbContext.Banks.Any(x => x.bank_code == request.bank_code))
				{
					_log.Warning("CreateBank", "Bank code already exists", false);
					return await BaseResponse.GenerateResponseAsync(new { message = "Bank code already exists" }, ResponseCode.WARNING_0001, System.Net.HttpStatusCode.UnprocessableEntity);
				}

				// Check for pending requests
				if (_dbContext.ChangeRequests
					.Where(cr => cr.type == _Module)
					.Where(cr => cr.auth_action == AuthActions.PENDING)
					.Where(cr => cr.new_record.Contains("\"bank_code\":\"" + bank.bank_code + "\"")).ToList().Count > 0)
				{
					_log.Warning("CreateBank", "Already this bankcode has a pending request", false);
					return await BaseResponse.GenerateResponseAsync(new { message = "Already this bankcode has a pending request" }, ResponseCode.WARNING_0002, System.Net.HttpStatusCode.UnprocessableEntity);
				}
				// Runs only after both duplicate checks pass, so a rejected request leaves no
				// image on disk.
				bank.logo = SupportUtils.SaveBase64AsImage(request.logo, logoFileBase, logoFileLocation, logoFileName);
				ChangeRequest changeRequest = new ChangeRequest();
				changeRequest.type = _Module;
				changeRequest.pending_action = PendingActions.CREATE;
				changeRequest.auth_action = AuthActions.PENDING;
				changeRequest.new_record = JsonConvert.SerializeObject(bank);
				changeRequest.requested_branch_code = request.Auth.Branch;
				changeRequest.requested_by = request.Auth.Username;

				_dbContext.ChangeRequests.Add(changeRequest);
				await _dbContext.SaveChangesAsync();

				_log.Info("CreateBank", "Bank sent for approval", false);
				await _ActivityLog.Warning(ActivityTypes.CREATE, "bank create request : bank - " + request.bank_code, request.Auth.Username);

				return await BaseResponse.GenerateResponseAsync(new { message = "Bank sent for approval" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
			}
			catch (System.Exception exc)
			{
				_log.Info("Exception", exc, false);
				return await BaseResponse.GenerateResponseAsync(new { message = exc.Message }, ResponseCode.EXCEPTION, System.Net.HttpStatusCode.InternalServerError);
			}
		}

		public async Task<BaseResponse> GetForEdit(GetItemForEditRequest request)
		{
			// Find looks up by primary key; the bank is returned whether or not it is locked by a
			// pending change.
			Bank bank = _dbContext.Banks.Find(request.Id);

			if (bank == null)
			{
				return await BaseResponse.GenerateResponseAsync(new { message = "Bank not found" }, ResponseCode.WARNING_0001, System.Net.HttpStatusCode.UnprocessableEntity);
			}
			
			await _ActivityLog.Info(ActivityTypes.VIEW, "get bank for edit request: bank code - " + bank.bank_code, request.Auth.Username);
			return await BaseResponse.GenerateResponseAsync(new { bank = bank }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
		}


		public async Task<BaseResponse> Edit(BankEditRequest request)
		{
			try
			{
				Bank bank = _dbContext.Banks.Find(request.id);
				if (bank == null)
				{
					return await BaseResponse.GenerateResponseAsync(new { message = "Bank not found" }, ResponseCode.WARNING_0001, System.Net.HttpStatusCode.UnprocessableEntity);
				}
				// The clone is taken before locked is set, so original_record holds the bank as it
				// was stored, with locked still 0.
				Bank originalRecord = (Bank) bank.Clone();

				// Check for pending change requests of selected bank
				if (bank.locked == 1)
				{
					_log.Warning("EditBank", "Pending change request for Bank '" + originalRecord.bank_code + "' exists", false);
					return await BaseResponse.GenerateResponseAsync(new { message = "Pending change request for Bank '" + originalRecord.bank_code + "' exists" }, ResponseCode.WARNING_0001, System.Net.HttpStatusCode.UnprocessableEntity);
				}
				// Check for existing bank
				if (_dbContext.Banks.Any(x => x.id != request.id && x.bank_code == request.bank_code))
				{
					_log.Warning("EditBank", "Bank code already exists", false);
					return await BaseResponse.GenerateResponseAsync(new { message = "Bank code already exists" }, ResponseCode.WARNING_0002, System.Net.HttpStatusCode.UnprocessableEntity);
				}

				// Applied to the tracked entity and saved by the same SaveChangesAsync call that
				// stores the change request.
				bank.locked = 1;

				Bank new_bank = new Bank();
				new_bank.id = request.id;
				new_bank.bank_code = request.bank_code;
				new_bank.bank_name = request.bank_name;
				new_bank.disabled = request.disabled;
				// Starts from the stored logo, so a null or empty logo in the request keeps the
				// current image.
				new_bank.logo = bank.logo;

				// save base64 string logo as image to filesystem and return the file name back
				string logoFileBase = _hostingEnvironment.WebRootPath;
				string logoFileLocation = "Images/Bank/Temp";
				string logoFileName = request.bank_code + ".jpg";

				if (!string.IsNullOrEmpty(request.logo))
				{
					// A value equal to the stored logo is kept as is; any other value is treated
					// as base64 and written to the temp folder under the requested bank code.
					if (request.logo == bank.logo)
					{
						new_bank.logo = bank.logo;
					}
					else
					{
						new_bank.logo = SupportUtils.SaveBase64AsImage(request.logo, logoFileBase, logoFileLocation, logoFileName);
					}
				}

				ChangeRequest changeRequest = new ChangeRequest();
				changeRequest.type = _Module;
				changeRequest.pending_action = PendingActions.UPDATE;
				changeRequest.auth_action = AuthActions.PENDING;
				changeRequest.original_record = JsonConvert.SerializeObject(originalRecord);
				changeRequest.new_record = JsonConvert.SerializeObject(new_bank);
				changeRequest.requested_branch_code = request.Auth.Branch;
				changeRequest.requested_by = request.Auth.Username;

				_dbContext.ChangeRequests.Add(changeRequest);
				await _dbContext.SaveChangesAsync();

				_log.Info("EditBank", "Sent for approval", false);
				await _ActivityLog.Warning(ActivityTypes.UPDATE, "bank edit request : bank - " + new_bank.bank_code, request.Auth.Username);

				return await BaseResponse.GenerateResponseAsync(new { message = "Bank sent for approval" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
			}
			catch (System.Exception exc)
			{
				_log.Info("Exception", exc, false);
				return await BaseResponse.GenerateResponseAsync(new { message = exc.Message }, ResponseCode.EXCEPTION, System.Net.HttpStatusCode.InternalServerError);
			}
		}

		
		/// <summary>
		/// Looks up the change request for this module, blocks self-approval for non-super-admins,
		/// then applies an approve or reject; only PENDING requests can be acted on.
		/// </summary>
		public async Task<BaseResponse> Approval(ApprovalRequest request)
		{
			ChangeRequest changeRequest = _dbContext.ChangeRequests.Where(cr => cr.id == request.changeRequestId && cr.type == _Module).FirstOrDefault();

			// Another Admin attempts to authorize
			if (changeRequest != null && !request.Auth.IsSuperAdmin() && changeRequest.requested_by == request.Auth.Username)
			{
				return await BaseResponse.GenerateResponseAsync(new { message = "Same user detected" }, ResponseCode.WARNING_0001, System.Net.HttpStatusCode.UnprocessableEntity);
			}

			if (changeRequest != null)
			{
				if (changeRequest.auth_action != AuthActions.PENDING)
				{
					return await BaseResponse.GenerateResponseAsync(new { message = "This request has already been Approved/Rejected" }, ResponseCode.WARNING_0002, System.Net.HttpStatusCode.UnprocessableEntity);
				}

				// The proposed bank is deserialized before the branch so both approve and reject
				// can use its code, and its id for updates.
				Bank bank = JsonConvert.DeserializeObject<Bank>(changeRequest.new_record);
				
				if (request.actionTaken == "approve")
				{
					if (changeRequest.pending_action == PendingActions.CREATE)
					{
						// The deserialized bank is inserted as a new row; the change request
						// status and the insert are saved in one SaveChangesAsync call.
						_dbContext.Banks.Add(bank);

						ChangeRequest cr = _dbContext.ChangeRequests.Find(changeRequest.id);
						cr.auth_action = AuthActions.APPROVED;
						cr.authenticated_by = request.Auth.Username;

						await _dbContext.SaveChangesAsync();

						string activity = "a bank with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : bank - " + bank.bank_code;
						await _ActivityLog.Info(ActivityTypes.APPROVE, activity, request.Auth.Username);
						return await BaseResponse.GenerateResponseAsync(new { message = "Request approved successfully" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
					}
					else if (changeRequest.pending_action == PendingActions.UPDATE)
					{
						// Copies the approved fields onto the tracked row and clears locked so the
						// bank can be edited again; the deleted flag is left untouched.
						Bank _bank = _dbContext.Banks.Find(bank.id);
						_bank.bank_code = bank.bank_code;
						_bank.bank_name = bank.bank_name;
						_bank.logo = bank.logo;
						_bank.disabled = bank.disabled;
						_bank.locked = 0;

						ChangeRequest cr = _dbContext.ChangeRequests.Find(changeRequest.id);
						cr.auth_action = AuthActions.APPROVED;
						cr.authenticated_by = request.Auth.Username;

						await _dbContext.SaveChangesAsync();

						string activity = "a bank with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : bank - " + bank.bank_code;
						await _ActivityLog.Info(ActivityTypes.APPROVE, activity, request.Auth.Username);
						return await BaseResponse.GenerateResponseAsync(new { message = "Request approved successfully" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
					}

					// Reached when an approved request's pending_action is neither CREATE nor
					// UPDATE.
					return BaseResponse.GenerateResponse(new { message = "Invalid change request type" }, ResponseCode.INVALID_CHANGE_REQUEST, System.Net.HttpStatusCode.UnprocessableEntity);
				}
				else if (request.actionTaken == "reject")
				{
					ChangeRequest cr = _dbContext.ChangeRequests.Find(changeRequest.id);
					cr.auth_action = AuthActions.REJECTED;
					cr.authenticated_by = request.Auth.Username;

					// Only updates lock a bank, so only rejecting an update needs to clear locked;
					// a rejected create has no bank row.
					if (changeRequest.pending_action == PendingActions.UPDATE)
					{
						Bank _bank = _dbContext.Banks.Find(bank.id);
						_bank.locked = 0;
					}

					await _dbContext.SaveChangesAsync();

					string activity = "a bank with pending action " + changeRequest.pending_action + ", " + (request.actionTaken == "approve" ? "approved" : "rejected") + " successfully : bank - " + bank.bank_code;
					await _ActivityLog.Info(ActivityTypes.REJECT, activity, request.Auth.Username);
					return BaseResponse.GenerateResponse(new { message = "Request rejected successfully" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
				}
				// actionTaken must equal "approve" or "reject" exactly; string comparison here is
				// case-sensitive.
				return BaseResponse.GenerateResponse(new { message = "Unrecognized action" }, ResponseCode.UNRECOGNIZED_ACTION, System.Net.HttpStatusCode.UnprocessableEntity);
			}
			return BaseResponse.GenerateResponse(new { message = "Change request not found" }, ResponseCode.CHANGE_REQUEST_NOT_FOUND, System.Net.HttpStatusCode.UnprocessableEntity);
		}
	}
}
