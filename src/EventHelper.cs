using System.Diagnostics;

namespace DaltetecOpen.LaunchHandler
{
    /// <summary>
    /// Writes daltetec-open's information and error entries to the event log
    /// </summary>
    public class EventHelper
    {
        private string source;

        /// <summary>
        /// Constructor for EventHelper class
        /// </summary>
        /// <param name="source">event source name the entries are written under</param>
        public EventHelper(string source)
        {
            this.source = source;
        }

        /// <summary>
        /// Writes an Information entry
        /// </summary>
        /// <param name="location"></param>
        /// <param name="message"></param>
        public void HandleInformation(string location, string message)
        {
            EventLog.WriteEntry(source, location + ": " + message, EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes an Error entry
        /// </summary>
        /// <param name="location"></param>
        /// <param name="message"></param>
        public void HandleError(string location, string message)
        {
            EventLog.WriteEntry(source, location + ": " + message, EventLogEntryType.Error);
        }
    }
}
