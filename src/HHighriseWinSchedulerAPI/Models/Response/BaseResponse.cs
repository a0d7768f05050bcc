/*
 * Defines the JSON reply shapes: a success flag with a message for the client, and an extended
 * form that adds delivery counters and per-message results.
 */
using System.Collections.Generic;

namespace HHighriseWinSchedulerAPI.Models.Response
{
    public class BaseResponse
    {
        #region Public Properties
        public bool IsSuccess { get; set; }
        public string ClientMessage { get; set; } = string.Empty;
        #endregion
    }
    /// <summary>
    /// Adds delivery counters and a list of per-message Result entries to the base success flag and
    /// message.
    /// </summary>
    public class FCMResponse : BaseResponse
    {
        public long multicast_id { get; set; }
        public int success { get; set; }
        public int failure { get; set; }
        public int canonical_ids { get; set; }
        public List<Result> results { get; set; }

    }
    public class Result
    {
        public string message_id { get; set; }
        public string error { get; set; }
    }
}
