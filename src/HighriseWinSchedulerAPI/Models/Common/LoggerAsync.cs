using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace HighriseWinSchedulerAPI.Models.Common
{
    /// <summary>
    /// Appends one line per call to a daily file in the Logs folder beside the program. Calls may
    /// overlap (some callers do not await), so writes go one at a time.
    /// </summary>
    public class LoggerAsync
    {
        private static readonly LoggerAsync _instance = new LoggerAsync();
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);

        public static LoggerAsync GetInstance
        {
            get { return _instance; }
        }

        public async Task LogAsync(LogType type, string message)
        {
            DateTime now = DateTime.Now;
            string folder = Path.Combine(AppContext.BaseDirectory, "Logs");
            string line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}";
            await _gate.WaitAsync().ConfigureAwait(false);
            try
            {
                Directory.CreateDirectory(folder);
                await File.AppendAllTextAsync(Path.Combine(folder, $"{now:yyyyMMdd}.log"), line).ConfigureAwait(false);
            }
            finally
            {
                _gate.Release();
            }
        }
    }
}
