/*
 * One element of PendingAlert.Documents' JSON array; the tests join Default_Location and
 * Virtual_URL with Uploaded_File_Name.
 */
namespace HighriseWinSchedulerAPI.Models.Entity
{
    public class FileMetadata
    {
        public string Default_Location { get; set; }
        public string Uploaded_File_Name { get; set; }
        public string Original_File_Name { get; set; }
        public string Virtual_URL { get; set; }
    }
}
