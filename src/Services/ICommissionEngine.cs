/*
 * Declares one commission-deduction operation per transaction kind: EChannelling, Biller, CEFT and
 * Thyaga. Each takes that kind's initial-data type and returns its matching final-data type rather
 * than a BaseResponse.
 */
using WelreRix.Data;
using ApplicationCore.Common;

namespace WelreRix.Services
{
    public interface ICommissionEngine
    {
        Task<EChannellingFinalCommisionDeductionData> EChannellingCommissionDeduction(EChannellingInitialCommisionDeductionData initialData);
        Task<BillerFinalCommisionDeductionData> BillerCommissionDeduction(BillerInitialCommisionDeductionData initialData);
        /// <summary>
        /// The display parameter defaults to false, so existing callers that pass only initialData
        /// get that behaviour.
        /// </summary>
        Task<CEFTFinalCommisionDeductionData> CEFTCommissionDeduction(CEFTInitialCommisionDeductionData initialData, bool display = false);
        Task<ThyagaFinalCommisionDeductionData> ThyagaCommissionDeduction(ThyagaInitialCommisionDeductionData initialData);

    }
}
