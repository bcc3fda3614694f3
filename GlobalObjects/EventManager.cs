/*
 * Maps the program's EventLevel to an application event log type, then writes the text with its
 * module name and id.
 */
using ZalvaVia.SiteManager;

namespace ZalvaVia.GlobalObjects
{
    /// <summary>
    /// Writes the program's messages to the application event log.
    /// </summary>
    public static class EventManager
    {
        public static void WriteMessage(int id, string module, EventLevel level, string text)
        {
            // Verbose, Debug and any other unmatched level keep this default. Info has the same
            // value as Information, so it logs as InfoMessage.
            int type = AppEventLog.Verbose;
            switch (level)
            {
                case EventLevel.Error:
                    type = AppEventLog.Error;
                    break;
                case EventLevel.Warning:
                    type = AppEventLog.Warning;
                    break;
                case EventLevel.Information:
                    type = AppEventLog.InfoMessage;
                    break;
            }
            AppEventLog.Write(module, text, type, id);
        }
    }
}
