// Replacement for the maker's Torrozo.Core logger: writes each entry to System.Diagnostics.Trace.
using System.Diagnostics;

namespace Torrozo.Core.RT.Log
{
    public static class LOG
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Warning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }
}
