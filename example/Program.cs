// Stands in for iikoFront: a console log, a host terminal and restaurant from the arguments,
// and the plug-in loaded, then unloaded on Enter.
using System;
using Resto.Front.Api;

PluginContext.Log = new ConsoleLog();
PluginContext.Operations = new Host(args);
var plugin = new Plugin.EntryPoint();
Console.ReadLine();
plugin.Dispose();

class ConsoleLog : ILog {
    public void Info(string message) => Console.WriteLine("Info: " + message);
    public void Warn(string message) => Console.WriteLine("Warn: " + message);
    public void Error(string message, Exception exception) => Console.WriteLine($"Error: {message}\n{exception}");
}

public class Host(string[] args) : IOperationService {
    private readonly Guid terminalId = Guid.NewGuid();

    public ITerminal GetHostTerminal() => new Terminal(terminalId, args[0]);

    public IRestaurant GetHostRestaurant() => new Restaurant(args[1], args[2]);
}

record Terminal(Guid Id, string Name) : ITerminal;

record Restaurant(string Name, string DepartmentCode) : IRestaurant;
