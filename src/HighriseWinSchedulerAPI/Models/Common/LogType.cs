/*
 * Severity that LoggerAsync writes in brackets on each line: Info or Exception.
 */
namespace HighriseWinSchedulerAPI.Models.Common
{
    public enum LogType
    {
        Info,
        Exception
    }
}
