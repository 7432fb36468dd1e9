/*
 * A test module logs its start, with the host terminal's name, and its stop through a Serilog
 * logger tagged with a source context. Initialize must run before Run or Stop, or Log is still
 * null.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Core;

namespace Test {
    public static class PluginContext {
        public static ILogger Log { get; private set; }

        public static void Initialize() {
            // This is taken from the static Serilog logger at call time, so the global logger
            // should be configured before this runs.
            Log = Serilog.Log.ForContext(Constants.SourceContextPropertyName, "Test");
        }
    }

    public static class Plugin {
        public static void Run(Stack<IDisposable> subscriptions) {
            PluginContext.Log.Information(
                "Test module started on terminal {TerminalName}",
                Resto.Front.Api.PluginContext.Operations.GetHostTerminal().Name
            );
        }

        public static void Stop() {
            PluginContext.Log.Information("Test module stopped");
        }
    }
}
