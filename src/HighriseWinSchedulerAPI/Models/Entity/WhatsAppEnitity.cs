/*
 * Shapes one gateway message: To_Number lists the recipients and Types the attached documents,
 * each with its link, file name and type.
 */
using System.Collections.Generic;

namespace HighriseWinSchedulerAPI.Models.Entity
{
    public class WhatsAppEnitity
    {
        public int GUID { get; set; }
        public int Account_Id { get; set; }
        public int Event_Id { get; set; }
        public int Template_Id { get; set; }
        public int Ref_Id1 { get; set; }
        public int Ref_Id2 { get; set; }
        /// <summary>
        /// A list, so one message can name several recipients.
        /// </summary>
        public List<string> To_Number { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
        public int UserId { get; set; }
        public List<Documents> Types { get; set; }
    }
}
