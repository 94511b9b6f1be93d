/*
 * Reports progress as a current and a total amount plus a message.
 */
namespace NormeDor.Models
{
    public class TaskProgressReport
    {
        public double CurrentProgressAmount { get; set; }
        public double TotalProgressAmount { get; set; }
        public string CurrentProgressMessage { get; set; }
    }
}
