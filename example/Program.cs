// Starts the plug-in as the game would, then reads session lines from standard input (see README).
Host.Start(System.Array.IndexOf(args, "--cleanesthud") >= 0);
for (string line; (line = System.Console.ReadLine()) != null;)
{
    System.Console.WriteLine("> " + line);
    try { Host.Line(line); }
    catch (System.Exception e) { System.Console.WriteLine($"host: cannot do \"{line}\": {e.Message}"); }
}
