/*
 * Entity kinds numbered 1 to 3; PaySlip's value travels as Entity_type_Id.
 */
namespace HighriseWinSchedulerAPI.Models.Common
{
    public enum EntityTypeId
    {
        PrintWorkOrder = 1,
        Broker,
        PaySlip
    }
}
