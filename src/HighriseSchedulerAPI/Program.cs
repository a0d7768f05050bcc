using HHighriseWinSchedulerAPI.Models.Response;
using HighriseSchedulerAPI.Models.SchedulerJob;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace HighriseSchedulerAPI
{
    public class Program
    {
        /// <summary>
        /// Sends each alert of the JSON array in the file named by args[0], in order, and prints
        /// one line per alert with its result.
        /// </summary>
        public static void Main(string[] args)
        {
            List<PendingAlert> alerts = JsonConvert.DeserializeObject<List<PendingAlert>>(File.ReadAllText(args[0]));
            foreach (PendingAlert alert in alerts)
            {
                BaseResponse response = new WhatsAppJob().SendWhatsMessage(alert);
                Console.WriteLine($"{alert.GUID} {alert.Alert_To}: {JsonConvert.SerializeObject(response)}");
            }
        }
    }
}
