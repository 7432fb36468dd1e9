/*
 * Writes start and stop messages through Serilog's static logger and keeps no state between the
 * two calls.
 */
using Serilog;

namespace Awesome.Iiko.ViewSession {
    public static class ViewSession {
        public static void Initialize() {
            Log.Information("View session started");
        }

        public static void Shutdown() {
            Log.Information("View session stopped");
        }
    }
}
