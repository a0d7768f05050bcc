/*
 * Numbers the document kinds that PendingAlert.DocType_Id can name, from WorkOrder = 1 up to
 * PaySlip = 21.
 */
namespace HighriseWinSchedulerAPI.Models.Common
{
    /// <summary>
    /// The document types that WorkFlowExportToPDF can render. 0 means no document type.
    /// </summary>
    public enum DocType
    {
        /// <summary>
        /// Each later member is one more than the one above it, so inserting or reordering a member
        /// shifts every stored DocType_Id after it.
        /// </summary>
        WorkOrder = 1,
        ContractorRA,
        PurchaseOrder,
        LabourRequition,
        ServiceRequest,
        ContractorRAPayment,
        ContractorAdvancePayment,
        ContractorMobilsationAdvanceVoucher,
        ContractorRetentionVoucher,
        ServiceMobilsationAdvanceVoucher,
        ProvisionalAccountVoucher,
        ContractorMobilsationAdvanceRecovery,
        DMAPayment,
        SaleAgreementDocuments,
        PossessionDocuments,
        CancelledFlatDocuments,
        FlatTransferDocuments,
        CustomerTransferDocuments,
        ProjectCategoryDocuments,
        BrokerageBillPayment,
        PaySlip
    }
}
