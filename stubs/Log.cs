/*
 * Stand-in for the Biss logger (Biss.Log.Producer), which no registry serves: each message goes on
 * to System.Diagnostics.Trace with its level.
 */
using System.Diagnostics;

namespace Biss.Log.Producer.Logging
{
    public static class Log
    {
        public static void LogInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }
    }
}
