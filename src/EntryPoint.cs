/*
 * Starts the plugin in its constructor and stops it in Dispose. Startup builds a Serilog logger
 * that writes to Sentry and to an Iiko sink, initializes the view session and runs the plugin
 * logic, which pushes its disposables onto a shared stack. Dispose stops the plugin, disposes
 * those subscriptions newest first, shuts down the view session and closes the logger. Each
 * teardown step catches its own exceptions so that one failure does not skip the later steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Events;

namespace Plugin {

    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin {
        /// <summary>
        /// Filled by the running plugin logic during startup. A stack lets Dispose release the most
        /// recent registration first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;

        public EntryPoint() {
            subscriptions = new Stack<IDisposable>();

            // Startup failures are logged to the host log rather than thrown. The plugin object is
            // still constructed, and Dispose later releases whatever subscriptions were pushed
            // before the failure.
            try {
                InitializeComponents();
                ViewSession.Initialize();
                Test.Plugin.Run(subscriptions);
                Log.Warning(
                    "Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    "%plugin_project_name%",
                    "0.1.82",
                    "dev"
                );
            } catch (Exception e) {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void InitializeComponents() {
            // The logger is set up first so the steps after it can log through Serilog.
            InitializeLogger();
            Test.PluginContext.Initialize();
        }

        private static void InitializeLogger() {
            Log.Logger = new LoggerConfiguration()
                         .Enrich.WithProperty("ProjectName", "%plugin_project_name%")
                         .Enrich.WithProperty("SourceName", "plugin")
                         .Enrich.WithProperty("ReleaseVersion", "0.1.82")
                         .Enrich.WithProperty("ReleaseType", "dev")
                         .WriteTo.Sentry(
                             x => {
                                 x.Dsn = "https://examplePublicKey@sentry.example/0";
                                 x.SendDefaultPii = true;
                                 x.StackTraceMode = StackTraceMode.Enhanced;
                                 x.MaxBreadcrumbs = 300;
                                 x.Environment = "dev";
                                 x.Release = "0.1.82";
                                 x.MinimumBreadcrumbLevel = LogEventLevel.Information;
                                 // Information and above become breadcrumbs only, while Warning
                                 // and above are sent as events. That is why the startup message
                                 // is logged as a warning.
                                 x.MinimumEventLevel = LogEventLevel.Warning;
                                 x.DefaultTags.Add("ProjectName", "%plugin_project_name%");
                                 x.DefaultTags.Add("SourceName", "plugin");
                                 x.DefaultTags.Add("ReleaseVersion", "0.1.82");
                                 x.DefaultTags.Add("ReleaseType", "dev");

                                 AddIikoTags(x);
                             }
                         )
                         .WriteTo.IikoSink(null)
                         .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions item) {
            #region Tags

            // These tags are read from the host once, when the logger is built, and stay fixed for
            // the logger's lifetime.
            var hostTerminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", hostTerminal.Id.ToString());
            item.DefaultTags.Add("TerminalName", hostTerminal.Name);

            var hostRestaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", hostRestaurant.Name);
            item.DefaultTags.Add("DepartmentCode", hostRestaurant.DepartmentCode);

            #endregion
        }

        public void Dispose() {
            try {
                Test.Plugin.Stop();
            } catch (InvalidComObjectException) { } catch (Exception e) {
                PluginContext.Log.Error(e.Message, e);
            }

            // Pops until the stack is empty, so each subscription is disposed once, newest first,
            // even when an earlier one throws.
            while (subscriptions.Any()) {
                try {
                    subscriptions.Pop().Dispose();
                } catch (InvalidComObjectException) { } catch (Exception e) {
                    PluginContext.Log.Error(e.Message, e);
                }
            }

            try {
                ViewSession.Shutdown();
            } catch (Exception e) {
                PluginContext.Log.Error(e.Message, e);
            }

            // Flushes buffered Sentry events before the plugin unloads. The final message goes to
            // the host log because Serilog is closed by then.
            Log.CloseAndFlush();

            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
