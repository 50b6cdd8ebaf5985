using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plug-in once, as the example does, and plays host lines, returning what they printed.
public static class Session
{
    static bool started;
    public static string startLog;

    public static string Play(params string[] lines)
    {
        var output = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(output);
        try
        {
            if (!started) { started = true; Host.Start(false); startLog = output.ToString(); }
            foreach (var line in lines) Host.Line(line);
        }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }
}
