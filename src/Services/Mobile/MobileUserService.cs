/*
 * Handles mobile user accounts: it checks whether identifying fields are already taken, reports
 * account and device status, registers users with a follow-up KYC request, and changes the stored
 * PIN in three ways. Register calls CheckUniqueFields on this same instance and casts the response
 * Data to UniqueFieldStatus, so the two must stay in step. A new user is saved before the KYC
 * request is built because that request needs the generated user id. PINs are stored only as the
 * output of SupportUtils.CreateMD5, so every comparison hashes the input first, and each PIN
 * change edits an entity tracked by the shared context and then calls SaveChangesAsync.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using WelreRix.Models;
using WelreRix.Models.Mobile;
using ApplicationCore.Common.Utils;
using WelreRix.Persistance;
using WelreRix.Requests;
using WelreRix.Requests.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Logger_.NET_;
using Innofactor.EfCoreJsonValueConverter;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Linq.Expressions;

namespace WelreRix.Services.Mobile
{
	class MobileUserService : IMobileUserService
	{
		/// <summary>
		/// Database context shared by every method. Entities loaded through it are tracked, so
		/// setting user.password and then calling SaveChangesAsync writes the new value.
		/// </summary>
		IApplicationDBContext _dbContext;
		IWebHostEnvironment _hostEnvironment;
		IKycService _kycService;
		IMobileGeneralService _mobileGeneralService;
		Log _log;

		public MobileUserService(IApplicationDBContext dBContext, IWebHostEnvironment hostEnvironment, IKycService kycService, IMobileGeneralService mobileGeneralService, Log log)
		{
			_dbContext = dBContext;
			_hostEnvironment = hostEnvironment;
			_kycService = kycService;
			_mobileGeneralService = mobileGeneralService;
			_log = log;
		}

		/// <summary>
		/// Each flag is set only when its input is non-empty and otherwise keeps the
		/// UniqueFieldStatus default. Rows whose id equals request.user_id are excluded, so a
		/// user's own record never counts as a clash. Register leaves user_id unset.
		/// </summary>
		public async Task<BaseResponse> CheckUniqueFields(MobileCheckUniqueFieldsRequest request)
		{
			var status = new UniqueFieldStatus();

			if (request.uid_type == "NIC")
			{
				// ConvertNIC gives two NIC variants, and a stored uid equal to either one counts
				// as taken.
				var nics = SupportUtils.ConvertNIC(request.uid);

				if (!string.IsNullOrEmpty(request.uid))
				{
					status.uidExist = await _dbContext.MobileUsers.Where(x => x.id != request.user_id).AnyAsync(x => x.uid == nics[0] || x.uid == nics[1]);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(request.uid))
				{
					// For other uid types, uid is compared case-insensitively by lowering both
					// sides.
					status.uidExist = await _dbContext.MobileUsers.Where(x => x.id != request.user_id).AnyAsync(x => x.uid.ToLower() == request.uid.ToLower());
				}
			}

			if (!string.IsNullOrEmpty(request.email))
			{
				// Email is compared by exact equality, unlike the non-NIC uid.
				status.emailExist = await _dbContext.MobileUsers.Where(x => x.id != request.user_id).AnyAsync(x => x.email == request.email);
			}

			if (!string.IsNullOrEmpty(request.nic))
			{
				var nics = SupportUtils.ConvertNIC(request.nic);

				status.nicExists = await _dbContext.MobileUsers.Where(x => x.id != request.user_id).AnyAsync(x => x.nic == nics[0] || x.nic == nics[1]);
			}

			if (!string.IsNullOrEmpty(request.dial_code) && !string.IsNullOrEmpty(request.phone_no))
			{
				// The phone number is compared on dial code plus number joined together, for
				// example "94" + "771234567". Register strips "+" before storing and checking, so
				// the stored form has no plus sign.
				status.phoneNoExists = await _dbContext.MobileUsers.Where(x => x.id != request.user_id).AnyAsync(x => (x.dial_code + x.phone_no) == (request.dial_code + request.phone_no));
			}

			return await BaseResponse.GenerateResponseAsync(status, ResponseCode.Success, HttpStatusCode.OK);
		}

		public async Task<BaseResponse> CheckUserStatus(MobileCheckUserStatusRequest request)
		{
			var nics = SupportUtils.ConvertNIC(request.uid);

			// Matches on the raw uid or on either NIC variant and takes the first row found.
			var user = await _dbContext.MobileUsers.Where(x => x.uid == request.uid || x.nic == nics[0] || x.nic == nics[1]).FirstOrDefaultAsync();

			MobileDevice? device = null;

			if (user != null)
			{
				// The device row must match both the user's uid and the given device_uuid.
				device = await _dbContext.MobileDevices.Where(x => x.uid == user.uid).Where(x => x.device_uuid == request.device_uuid).FirstOrDefaultAsync();
			}

			if (user != null)
			{
				bool disabled = user.disabled == 1 ? true : false;
				bool update_profile = user.update_profile == 1 ? true : false;
				bool device_registered = false;
				if (device != null)
				{
					// A device counts as registered only when its device_key is non-empty. An
					// existing row with no key reports false.
					device_registered = !String.IsNullOrEmpty(device.device_key);
				}

				return await BaseResponse.GenerateResponseAsync(new { disabled, update_profile, device_registered }, ResponseCode.Success, HttpStatusCode.OK);
			}
			else
			{
				// A missing user returns HTTP 422, with the NotFound code repeated in the body.
				return await BaseResponse.GenerateResponseAsync(new { message = "User not found", code = (int)ResponseCode.NotFound }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
			}
		}

		public async Task<BaseResponse> Register(MobileRegisterRequest request)
		{
			try
			{
				// Logs only the name, address, language and security question fields. Email,
				// phone, identifiers, password and images are left out of the log.
				_log.Info("Request", new { request.first_name, request.last_name, request.address_line1, request.address_line2, request.city, request.country, request.default_language, request.security_questions }, false);

				// The dial code is stored without "+", username is set to the email, and the
				// password is stored as the CreateMD5 output.
				MobileUser mobileUser = new MobileUser()
				{
					first_name = request.first_name,
					last_name = request.last_name,
					email = request.email,
					dial_code = request.dial_code.Replace("+", ""),
					phone_no = request.phone_no,
					uid_type = request.uid_type,
					uid = request.uid,
					nic = request.nic,
					username = request.email,
					password = SupportUtils.CreateMD5(request.password),
					address_line1 = request.address_line1,
					address_line2 = request.address_line2,
					city = request.city,
					country = request.country,
					default_language = request.default_language,
					security_questions = request.security_questions,
				};

				// Validate unique fields

				var reqUnique = new MobileCheckUniqueFieldsRequest
				{
					uid_type = mobileUser.uid_type,
					uid = mobileUser.uid,
					email = mobileUser.email,
					dial_code = mobileUser.dial_code,
					phone_no = mobileUser.phone_no,
					nic = mobileUser.nic,
				};

				// Runs the same duplicate checks used by clients. The cast depends on
				// CheckUniqueFields putting a UniqueFieldStatus in Data.
				var resUnique = await this.CheckUniqueFields(reqUnique);
				var uniqueFieldsStatus = (UniqueFieldStatus)resUnique.Data;

				// If any flag is true, registration stops before files or rows are written, and
				// the status object is returned so the caller can see which fields clash.
				if (uniqueFieldsStatus.emailExist == true || uniqueFieldsStatus.phoneNoExists == true || uniqueFieldsStatus.uidExist == true || uniqueFieldsStatus.nicExists == true)
				{
					return BaseResponse.GenerateResponse(resUnique.Data, ResponseCode.AlreadyExists, HttpStatusCode.UnprocessableEntity);
				}

				var path = _hostEnvironment.WebRootPath;
				// Images go under the web root in Images/Mobile/<uid>/ with fixed file names.
				// image1 and user_image are always saved, while image2 and image3 are saved only
				// when supplied and are otherwise left null.
				var addPath = "Images/Mobile/" + request.uid + "/";

				mobileUser.image1 = SupportUtils.SaveBase64AsImage(request.image1, path, addPath, "image1.jpg");
				mobileUser.image2 = request.image2 != null ? SupportUtils.SaveBase64AsImage(request.image2, path, addPath, "image2.jpg") : null;
				mobileUser.image3 = request.image3 != null ? SupportUtils.SaveBase64AsImage(request.image3, path, addPath, "image3.jpg") : null;
				mobileUser.user_image = SupportUtils.SaveBase64AsImage(request.user_image, path, addPath, "user_image.jpg");
				mobileUser.remaining_tran_count = 1;

				_dbContext.MobileUsers.Add(mobileUser);
				// Saving here fills in mobileUser.id, which the KYC request below needs as UserId.
				await _dbContext.SaveChangesAsync();

				// Create KYC request

				KycCreateRequest kycRequest = new KycCreateRequest();
				kycRequest.UserId = mobileUser.id;
				kycRequest.kyc_type = KycType.ORIGINAL;

				// The KYC data copies the values as stored, including the dial code without "+"
				// and the image paths returned by SaveBase64AsImage.
				kycRequest.KycData = new KycData
				{
					FirstName = new KycField<string> { value = mobileUser.first_name },
					LastName = new KycField<string> { value = mobileUser.last_name },
					DialCode = new KycField<string> { value = mobileUser.dial_code },
					PhoneNo = new KycField<string> { value = mobileUser.phone_no },
					UIDType = new KycField<string> { value = mobileUser.uid_type },
					UID = new KycField<string> { value = mobileUser.uid },
					NIC = new KycField<string> { value = mobileUser.nic },
					Email = new KycField<string> { value = mobileUser.email },
					AddressLine1 = new KycField<string> { value = mobileUser.address_line1 },
					AddressLine2 = new KycField<string> { value = mobileUser.address_line2 },
					City = new KycField<string> { value = mobileUser.city },
					Country = new KycField<string> { value = mobileUser.country },
					UserImage = new KycField<string> { value = mobileUser.user_image },
					Image1 = new KycField<string> { value = mobileUser.image1 },
					Image2 = new KycField<string> { value = mobileUser.image2 },
					Image3 = new KycField<string> { value = mobileUser.image3 },
				};

				// This runs after the user row is committed. An exception here is handled by the
				// catch below, and this method does not remove the saved row.
				await _kycService.CreateKycRequest(kycRequest);

				return BaseResponse.GenerateResponse(new { message = "Registration successful" }, ResponseCode.Success, HttpStatusCode.OK);
			}
			catch (Exception e)
			{
				// Any exception in the registration flow is logged and turned into a generic HTTP
				// 500 response.
				_log.Error("Exception", e, false);
				return BaseResponse.GenerateResponse(new { message = "Server error" }, ResponseCode.UnknownFailure, HttpStatusCode.InternalServerError);
			}
		}

		public async Task<BaseResponse> InitialPINChangeData(MobileInitialPINChangeRequest request)
		{
			var securityQuestions = new List<SecurityQuestion>();

			var user = _dbContext.MobileUsers.Where(x => x.email == request.email).FirstOrDefault();

			if (user != null)
			{
				// Each stored question id is looked up in SecurityQuestions, so the response holds
				// those question records in stored order rather than the user's saved answer
				// entries.
				foreach (var item in user.security_questions)
				{
					securityQuestions.Add(_dbContext.SecurityQuestions.Find(item.question_id));
				}

				return await BaseResponse.GenerateResponseAsync(
				new
				{
					security_questions = securityQuestions,
				},
				ResponseCode.Success,
				HttpStatusCode.OK);
			}
			else
			{
				return await BaseResponse.GenerateResponseAsync(
				new
				{
					message = "User not found",
					code = (int)ResponseCode.NotFound,
				},
				ResponseCode.NotFound,
				HttpStatusCode.UnprocessableEntity);
			}
		}

		public async Task<BaseResponse> PINChange1(MobilePINChangeRequest1 request) //Case where user has forget old PIN
		{
			var user = _dbContext.MobileUsers.Where(x => x.email == request.email).FirstOrDefault();
			// Starts true only if the user exists, at least one answer was sent, and every stored
			// question id appears among the submitted ones. With stored ids {1,3}, sending {1,3}
			// passes, but sending only {1} fails.
			bool matched = user != null && request.security_questions.Count > 0 && user.security_questions?.All(q => request.security_questions.Any(a => a.question_id == q.question_id)) == true;

			foreach (var item in request.security_questions)
			{
				// Each submitted answer must equal the stored answer ignoring case, so "colombo"
				// matches "Colombo". A submitted id with no stored question yields null on the
				// left and makes the check fail.
				if (user?.security_questions?.Where(x => x.question_id == item.question_id).FirstOrDefault()?.answer.ToLower() != item.answer.ToLower())
				{
					matched = false;
				}
			}

			if (matched == true)
			{
				user.password = SupportUtils.CreateMD5(request.new_password);
				await _dbContext.SaveChangesAsync();

				return BaseResponse.GenerateResponse(new { message = "PIN changed successfully" }, ResponseCode.Success, HttpStatusCode.OK);
			}
			else
			{
				return BaseResponse.GenerateResponse(new { message = "One of the answers is invalid", code = (int)ResponseCode.NotFound }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
			}
		}

		public async Task<BaseResponse> PINChange2(MobilePINChangeRequest2 request) // Case where user knows old PIN
		{
			// Both PINs are hashed first because only hashes are stored and compared.
			var oldHashedPassword = SupportUtils.CreateMD5(request.old_password);
			var newHashedPassword = SupportUtils.CreateMD5(request.new_password);

			// The user comes from the authenticated id, not from any identifier in the request
			// body.
			var user = _dbContext.MobileUsers.Find(request.Auth.Id);

			if (oldHashedPassword != user.password)
			{
				return BaseResponse.GenerateResponse(new { message = "Old PIN does not match", code = (int)ResponseCode.NotFound }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
			}

			user.password = newHashedPassword;
			await _dbContext.SaveChangesAsync();

			return BaseResponse.GenerateResponse(new { message = "PIN changed successfully" }, ResponseCode.Success, HttpStatusCode.OK);
		}

		public async Task<BaseResponse> PINChange3(MobilePINChangeRequest3 request) // Case where user note know old PIN and had to verify with OTP
		{
			// An OTP record must exist for this timestamp and email. VerifyOTP receives only the
			// timestamp and OTP, so this check is what ties the OTP to the email.
			if (!_dbContext.OtpRequests.Any(x => x.timestamp == request.timestamp && x.email == request.email))
			{
				return BaseResponse.GenerateResponse(new { message = "Invalid OTP", code = (int)ResponseCode.NotFound }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
			}
			var verificationRequest = new MobileOtpVerificationRequest();
			verificationRequest.timestamp = request.timestamp;
			verificationRequest.otp = request.otp;

			var result = await _mobileGeneralService.VerifyOTP(verificationRequest);

			// Any result other than 200 from VerifyOTP is passed back to the caller unchanged.
			if (result.StatusCode != 200)
			{
				return result;
			}

			// The user is found by the same email that was checked against the OTP record above.
			var user = _dbContext.MobileUsers.Where(x => x.email == request.email).First();
			user.password = SupportUtils.CreateMD5(request.new_password);
			await _dbContext.SaveChangesAsync();

			return BaseResponse.GenerateResponse(new { message = "PIN changed successfully", code = (int)ResponseCode.Success }, ResponseCode.Success, HttpStatusCode.OK);
		}
	}
}
