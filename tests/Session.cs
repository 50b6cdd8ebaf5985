using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plug-in once, as the example does, and plays host lines, returning what they printed.
public static class Session
{
    static bool started;
    public static string startLog;

    public static string Play(params string[] lines) => Capture(() =>
    {
        // Starts the plug-in on the first call only. The start output goes to startLog, so Play
        // returns only what the host lines printed.
        if (!started) { started = true; startLog = Capture(() => Host.Start(false)); }
        foreach (var line in lines) Host.Line(line);
    });

    // Runs mod code outside a host line and returns what it logged.
    public static string Capture(Action action)
    {
        var output = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(output);
        // The finally puts the previous writer back even when the action throws, so one failing
        // test does not leave later output captured.
        try { action(); }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }
}
