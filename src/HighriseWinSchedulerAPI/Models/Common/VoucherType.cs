/*
 * Voucher kinds numbered 1 to 7 by position; the tests expect VendorAdjustments (7) in a selection
 * formula.
 */
namespace HighriseWinSchedulerAPI.Models.Common
{
    public enum VoucherType
    {
        ContractorRAPayment = 1,
        ContractorAdvancePayment,
        ContractorMobilsationAdvanceVoucher,
        ContractorRetentionVoucher,
        ServiceMobilsationAdvanceVoucher,
        ProvisionalAccountsVoucher,
        VendorAdjustments
    }
}
