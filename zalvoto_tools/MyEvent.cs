/*
 * Writes a warning entry to the Windows event log under source, first registering that source in
 * the Application log if needed.
 */
using System.Diagnostics;

namespace zalvoto_tools
{
    /// <summary>Entries in the system's event log.</summary>
    public static class MyEvent
    {
        public static void Warning(string source, string text)
        {
            if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, "Application");
            EventLog.WriteEntry(source, text, EventLogEntryType.Warning);
        }
    }
}
