/*
 * Manages a signed-in user's saved transfer beneficiaries, filtering each beneficiary query by
 * user_table_id equal to request.Auth.Id. Create and Edit write directly to the table but refuse a
 * nickname or account number already used by another beneficiary of the same user, Delete removes
 * a row, and List returns all of the user's rows. Each response enriches beneficiaries with the
 * bank name looked up from the full Banks table, an empty string when the code has no match, and a
 * logo path built from the bank code.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using WelreRix;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Logger_.NET_;

namespace WelreRix.Services.Mobile
{
	internal class BeneficiaryService : IBeneficiaryService
	{
		IApplicationDBContext _dbContext;
		Logger_ .NET_.Log _log;

		public BeneficiaryService(
			IApplicationDBContext dBContext,
			Logger_ .NET_.Log log
		)
		{
			this._dbContext = dBContext;
			_log = log;
		}


        /// <summary>
        /// Both duplicate checks run before anything is saved; the row is inserted only when
        /// neither finds a match, and the response then echoes the saved values.
        /// </summary>
        public async Task<BaseResponse> Create(BeneficiaryCreateRequest request)
        {
            Beneficiary beneficiery = new Beneficiary();
            beneficiery.user_table_id = request.Auth.Id;
            beneficiery.bank_code = request.bank_code;
            beneficiery.branch_code = request.branch_code;
            beneficiery.account_number = request.account_number;
            beneficiery.account_type = request.account_type;
            beneficiery.beneficiary_name = request.beneficiary_name;
            beneficiery.nickname = request.nickname;
            bool nicknameExists = false;
            bool accountExists = false;
            List<Bank> banks = new List<Bank>();

            // Duplicates are only looked for within the same user, so two users may each save the
            // same account number or nickname.
            Beneficiary nickn = _dbContext.Beneficiaries.Where(x => x.user_table_id == beneficiery.user_table_id).Where(x => x.nickname == request.nickname).FirstOrDefault();
            Beneficiary acc = _dbContext.Beneficiaries.Where(x => x.user_table_id == beneficiery.user_table_id).Where(x => x.account_number == request.account_number).FirstOrDefault();
            banks = _dbContext.Banks.ToList();

            nicknameExists = nickn != null;
            accountExists = acc != null;

            if (nicknameExists == false && accountExists == false)
            {
                _dbContext.Beneficiaries.Add(beneficiery);
                await _dbContext.SaveChangesAsync();
            }

            // When both the nickname and the account number clash, the nickname warning is the one
            // returned.
            if (nicknameExists == true)
            {
                return BaseResponse.GenerateResponse(new { message = "Nickname already exists", code = (int)ResponseCode.WARNING_0001 }
                , ResponseCode.WARNING_0001, HttpStatusCode.UnprocessableEntity);
            }

            if (accountExists == true)
            {
                return BaseResponse.GenerateResponse(new { message = "Beneficiary Account Number Already Exists", code = (int)ResponseCode.WARNING_0002 }
                , ResponseCode.WARNING_0002, HttpStatusCode.UnprocessableEntity);
            }

            // The bank name is found in the in-memory bank list; an unknown bank code yields an
            // empty name rather than an error.
            Bank bnk = banks.Where(x => x.bank_code == beneficiery.bank_code).FirstOrDefault();
            string bankname = bnk == null ? "" : bnk.bank_name;

            // The logo path is built from the bank code alone, for example "/Images/Bank/ABC.jpg"
            // for code "ABC", without checking that the file exists.
            return BaseResponse.GenerateResponse(new
            {
                message = "Beneficiary saved successfully",
                beneficiary = new
                {
                    id = beneficiery.id,
                    bank_code = beneficiery.bank_code,
                    bank_name = bankname,
                    account_number = beneficiery.account_number,
                    account_type = beneficiery.account_type,
                    nickname = beneficiery.nickname,
                    beneficiary_name = beneficiery.beneficiary_name,
                    logo = "/Images/Bank/" + beneficiery.bank_code + ".jpg"
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }


        /// <summary>
        /// Same checks as Create, but the row being edited is excluded by id, so a beneficiary
        /// keeping its own nickname or account number is not a conflict.
        /// </summary>
        public async Task<BaseResponse> Edit(BeneficiaryEditRequest request)
        {
            bool nicknameExists = false;
            bool accountExists = false;
            Beneficiary beneficiery = null;
            List<Bank> banks = new List<Bank>();


            Beneficiary nickn = _dbContext.Beneficiaries.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.nickname == request.nickname).Where(x => x.id != request.id).FirstOrDefault();
            Beneficiary acc = _dbContext.Beneficiaries.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.account_number == request.account_number).Where(x => x.id != request.id).FirstOrDefault();

            nicknameExists = nickn != null;
            accountExists = acc != null;


            banks = _dbContext.Banks.ToList();

            if (nicknameExists == false && accountExists == false)
            {
                // The row is loaded only if it belongs to the caller, and its fields are changed
                // on the tracked entity, which SaveChangesAsync then persists.
                beneficiery = _dbContext.Beneficiaries.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.id == request.id).FirstOrDefault();
                beneficiery.bank_code = request.bank_code;
                beneficiery.branch_code = request.branch_code;
                beneficiery.account_number = request.account_number;
                beneficiery.account_type = request.account_type;
                beneficiery.beneficiary_name = request.beneficiary_name;
                beneficiery.nickname = request.nickname;
                await _dbContext.SaveChangesAsync();
            }

            if (nicknameExists == true)
            {
                return BaseResponse.GenerateResponse(new { message = "Nickname already exists", code = (int)ResponseCode.WARNING_0001 }
                , ResponseCode.WARNING_0001, HttpStatusCode.UnprocessableEntity);
            }

            if (accountExists == true)
            {
                return BaseResponse.GenerateResponse(new { message = "Beneficiary Account Number Already Exists", code = (int)ResponseCode.WARNING_0002 }
                , ResponseCode.WARNING_0002, HttpStatusCode.UnprocessableEntity);
            }

            Bank bnk = banks.Where(x => x.bank_code == beneficiery.bank_code).FirstOrDefault();
            string bankname = bnk == null ? "" : bnk.bank_name;

            return BaseResponse.GenerateResponse(new
            {
                message = "Beneficiary saved successfully",
                beneficiary = new
                {
                    id = beneficiery.id,
                    bank_code = beneficiery.bank_code,
                    bank_name = bankname,
                    account_number = beneficiery.account_number,
                    account_type = beneficiery.account_type,
                    nickname = beneficiery.nickname,
                    beneficiary_name = beneficiery.beneficiary_name,
                    logo = "/Images/Bank/" + beneficiery.bank_code + ".jpg"
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }


        /// <summary>
        /// The lookup is scoped to the caller; SaveChangesAsync runs even when nothing was removed,
        /// and the response fields are read from the in-memory entity after removal.
        /// </summary>
        public async Task<BaseResponse> Delete(BeneficiaryDeleteRequest request)
        {
            Beneficiary beneficiery = null;
            List<Bank> banks = new List<Bank>();

            beneficiery = _dbContext.Beneficiaries.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.id == request.id).FirstOrDefault();
            if (beneficiery != null)
            {
                _dbContext.Beneficiaries.Remove(beneficiery);
            }
            await _dbContext.SaveChangesAsync();

            banks = _dbContext.Banks.ToList();

            Bank bnk = banks.Where(x => x.bank_code == beneficiery.bank_code).FirstOrDefault();
            string bankname = bnk == null ? "" : bnk.bank_name;

            return BaseResponse.GenerateResponse(new
            {
                message = "Beneficiary deleted successfully",
                beneficiary = new
                {
                    id = beneficiery.id,
                    bank_code = beneficiery.bank_code,
                    bank_name = bankname,
                    account_number = beneficiery.account_number,
                    account_type = beneficiery.account_type,
                    nickname = beneficiery.nickname,
                    beneficiary_name = beneficiery.beneficiary_name,
                    logo = "/Images/Bank/" + beneficiery.bank_code + ".jpg"
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }


        /// <summary>
        /// Banks are loaded once and matched per beneficiary in memory, so the bank lookup costs
        /// one query regardless of how many beneficiaries the user has.
        /// </summary>
        public async Task<BaseResponse> List(BaseRequest request)
        {
            List<Bank> banks = new List<Bank>();
            List<Beneficiary> benificieries = _dbContext.Beneficiaries.Where(x => x.user_table_id == request.Auth.Id).ToList();
            banks = _dbContext.Banks.ToList();

            List<object> bens = new List<object>();

            foreach (Beneficiary item in benificieries)
            {
                Bank bnk = banks.Where(x => x.bank_code == item.bank_code).FirstOrDefault();
                string bankname = bnk == null ? "" : bnk.bank_name;

                // disabled is true only when the bank is found and its disabled flag is 1; a
                // beneficiary whose bank code matches no bank is reported as enabled.
                bool disabled = bnk != null && bnk.disabled == 1 ? true : false;

                bens.Add(new
                {
                    id = item.id,
                    bank_code = item.bank_code,
                    bank_name = bankname,
                    account_number = item.account_number,
                    nickname = item.nickname,
                    account_type = item.account_type,
                    beneficiary_name = item.beneficiary_name,
                    logo = "/Images/Bank/" + item.bank_code + ".jpg",
                    disabled = disabled
                });
            }

            return await BaseResponse.GenerateResponseAsync(new
            {
                beneficiaries = bens
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
    }

}
