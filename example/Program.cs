using System;
using System.IO;
using UnityEngine;

/// <summary>
/// dotnet run --project example [SCRIPT]: sets up the game scene and runs typed commands from SCRIPT
/// or standard input until "quit", the end of input, or the game quits. Debug lines are printed by
/// the host as they come.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = Console.In;
        if (args.Length > 0)
        {
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine("no such script: " + args[0]);
                return 1;
            }
            input = new StreamReader(args[0]);
        }
        bool echo = args.Length > 0;

        GameScene.Boot();
        string line;
        while (!Host.QuitRequested && (line = input.ReadLine()) != null)
        {
            if (echo && line.Trim().Length > 0)
            {
                Console.WriteLine("> " + line.Trim());
            }
            string output;
            try
            {
                output = Commands.Execute(line);
            }
            catch (Exception e)
            {
                output = "error: " + e.GetType().Name + ": " + e.Message;
            }
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
            if (Commands.IsQuit(line))
            {
                break;
            }
        }
        return 0;
    }
}
