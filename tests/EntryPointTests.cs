/*
 * Tests the plug-in entry point and the iiko sink by making the test class itself the host log. It
 * records each message and exception in order, with a host built from fixed terminal and
 * restaurant arguments.
 */
using Plugin;
using Plugin.Extension;
using Resto.Front.Api;
using Sentry;
using Serilog;
using Xunit;

public class EntryPointTests : ILog {
    private readonly List<string> lines = new();
    private readonly List<Exception> errors = new();

    public EntryPointTests() {
        // xUnit builds a new instance for each test, so every test starts with empty lists and
        // this instance as the host log.
        PluginContext.Log = this;
        PluginContext.Operations = new Host(["Till 1", "Cafe", "D7"]);
    }

    void ILog.Info(string message) => lines.Add("Info " + message);
    void ILog.Warn(string message) => lines.Add("Warn " + message);
    void ILog.Error(string message, Exception exception) {
        lines.Add("Error " + message);
        errors.Add(exception);
    }

    [Fact]
    public void LoadThenUnloadLogsStartAndStopInOrder() {
        // The expected list fixes the order: the view session and the test module start before the
        // start warning, then stop in reverse order before the final message.
        new EntryPoint().Dispose();
        // Serilog renders string property values in quotes, so the terminal name Till 1 appears as
        // "Till 1".
        Assert.Equal([
            "Info View session started",
            "Info Test module started on terminal \"Till 1\"",
            "Warn Start project:\"%plugin_project_name%\", version:\"0.1.82\", env:\"dev\"",
            "Info Test module stopped",
            "Info View session stopped",
            "Info Plugin stopped."
        ], lines);
    }

    [Fact]
    public void WarningsGoToSentryAsTaggedEventsWithInformationAsBreadcrumbs() {
        var plugin = new EntryPoint();
        SentryEvent sent = null;
        // Returning null from the processor drops the event after it is captured here, so nothing
        // leaves the process.
        SentrySdk.ConfigureScope(s => s.AddEventProcessor(e => {
            sent = e;
            return null;
        }));
        Log.Warning("Low {Paper}", "roll");
        plugin.Dispose();
        // The value "roll" is rendered quoted, giving Low "roll". The test also expects the
        // terminal name as a tag and the earlier start message as a breadcrumb.
        Assert.Equal(SentryLevel.Warning, sent.Level);
        Assert.Equal("Low \"roll\"", sent.Message.Message);
        Assert.Equal("Till 1", sent.Tags["TerminalName"]);
        Assert.Contains(sent.Breadcrumbs, b => b.Message == "View session started");
    }

    [Fact]
    public void FailedLoadIsLoggedAsOneErrorAndEscapesNobody() {
        // An empty argument array makes args[0] in the host throw IndexOutOfRangeException. The
        // test expects the entry point to log that exception as a single Error line and not
        // rethrow it.
        PluginContext.Operations = new Host([]);
        new EntryPoint();
        Assert.StartsWith("Error ", Assert.Single(lines));
        Assert.IsType<IndexOutOfRangeException>(Assert.Single(errors));
    }

    [Fact]
    public void IikoSinkMapsLevels() {
        var e = new Exception("x");
        // Passing null leaves rendering to Serilog's default formatting.
        var logger = new LoggerConfiguration().WriteTo.IikoSink(null).CreateLogger();
        logger.Information("i");
        logger.Warning("w");
        logger.Error(e, "e");
        logger.Fatal(e, "f");
        Assert.Equal(["Info i", "Warn w", "Error e", "Error f"], lines);
        // Only the Error and Fatal calls carry an exception through the sink, so e is recorded
        // twice.
        Assert.Equal([e, e], errors);
    }
}
