/*
 * Holds one queued alert as read from JSON; WhatsAppJob turns it into the gateway form and, for a
 * document, into a reporting request.
 */
namespace HighriseWinSchedulerAPI.Models.Entity
{
    /// <summary>
    /// One alert waiting to be sent. Documents holds a JSON array of FileMetadata.
    /// </summary>
    public class PendingAlert
    {
        public int GUID { get; set; }
        /// <summary>
        /// The tests expect this sent to the gateway as Account_Id.
        /// </summary>
        public int Alert_From { get; set; }
        public string Alert_To { get; set; }
        public int Event_Id { get; set; }
        public int WATemplate_Id { get; set; }
        /// <summary>
        /// The tests use 1 for plain text, 4 for document alerts and 5 for a location.
        /// </summary>
        public int Template_Type { get; set; }
        public int Ref_Id1 { get; set; }
        public int Ref_Id2 { get; set; }
        public int Token_Id { get; set; }
        public int UserId { get; set; }
        public string User_Name { get; set; }
        public string Message { get; set; }
        public string Documents { get; set; }
        public string Client_PostBack_URL { get; set; }
        public string Base_URL { get; set; }
        /// <summary>
        /// Holds a DocType value as an int, with 0 meaning no document.
        /// </summary>
        public int DocType_Id { get; set; }
        public string Display_SrNo { get; set; }
        public int WOHTMLPDF { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string LocationName { get; set; }
        public string Address { get; set; }
    }
}
