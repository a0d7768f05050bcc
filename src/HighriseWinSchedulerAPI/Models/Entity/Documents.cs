/*
 * One attachment for the gateway: its link, file name and type.
 */
namespace HighriseWinSchedulerAPI.Models.Entity
{
    public class Documents
    {
        public string link { get; set; }
        public string filename { get; set; }
        public string type { get; set; }
    }
}
