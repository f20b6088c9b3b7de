using System.Runtime.CompilerServices;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Traces the entering and leaving of a method, written from its callers (Enter at the start
    /// of a method, Leave in its finally block).
    /// </summary>
    public static class TraceHelper
    {
        public static void Enter([CallerMemberName] string methodName = "")
        {
            System.Diagnostics.Trace.WriteLine("Enter " + methodName);
        }

        public static void Leave([CallerMemberName] string methodName = "")
        {
            System.Diagnostics.Trace.WriteLine("Leave " + methodName);
        }
    }
}
