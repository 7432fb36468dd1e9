// Stand-in for Sentry.Serilog, which no registry serves: a Serilog sink handing on to the real
// Sentry SDK.
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog {
    /// <summary>
    /// A Serilog sink starts the Sentry SDK from the configured options. It captures events at or
    /// above the event level, keeps lower ones down to the breadcrumb level as breadcrumbs, and
    /// closes the SDK on dispose.
    /// </summary>
    public class SentrySerilogOptions : SentryOptions {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; }
        public LogEventLevel MinimumEventLevel { get; set; }
    }

    public static class SentrySinkExtensions {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration writeTo, Action<SentrySerilogOptions> configure) {
            var options = new SentrySerilogOptions();
            configure(options);
            return writeTo.Sink(new SentrySink(options, SentrySdk.Init(options)));
        }
    }

    internal sealed class SentrySink : ILogEventSink, IDisposable {
        private readonly SentrySerilogOptions options;
        private readonly IDisposable sdk;

        public SentrySink(SentrySerilogOptions options, IDisposable sdk) {
            this.options = options;
            this.sdk = sdk;
        }

        public void Emit(LogEvent logEvent) {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= options.MinimumEventLevel) {
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception) {
                    Message = message,
                    Level = logEvent.Level == LogEventLevel.Fatal ? SentryLevel.Fatal
                        : logEvent.Level == LogEventLevel.Error ? SentryLevel.Error
                        : SentryLevel.Warning
                });
            } else if (logEvent.Level >= options.MinimumBreadcrumbLevel) {
                SentrySdk.AddBreadcrumb(message);
            }
        }

        public void Dispose() {
            sdk.Dispose();
        }
    }
}
