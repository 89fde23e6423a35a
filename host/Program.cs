/*
 * Parses paired options, then runs a loop that either executes one queued stdin command on the App
 * or steps it. A background thread alone reads stdin and hands lines over through a
 * BlockingCollection, so the App is used only from the main thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Player360.Host
{
    // usage: Player360.Host [--port 8360] [--persistent <folder>] [--data <content server data folder>] [--setting <app setting file>]
    // Runs PLAYER360 at 30 frames a second and reads one command a line from stdin (see App.HELP).
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8360;
            string persistent = null, data = null, setting = null;
            // Options go in name/value pairs; an option with no value after it reaches the default
            // case and exits with code 1.
            for (int i = 0; i < args.Length; i += 2)
            {
                switch (i + 1 < args.Length ? args[i] : "")
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    // --persistent and --setting are made absolute against the current directory;
                    // --data is passed on as given.
                    case "--persistent": persistent = System.IO.Path.GetFullPath(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--setting": setting = System.IO.Path.GetFullPath(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 1;
                }
            }
            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                // At end of input the queue gets quit, so closing stdin is handled like typing
                // quit; IsBackground keeps this thread from holding the process open.
                lines.Add("quit");
            }) { IsBackground = true }.Start();
            Console.WriteLine(App.HELP);
            using (App app = new App(port, persistent, data, true, setting))
            {
                while (!app.hasQuit)
                {
                    // TryTake does not block: a waiting command runs in place of a frame, so Step
                    // is not called again until the queue is empty.
                    if (lines.TryTake(out string line))
                    {
                        Console.WriteLine("> " + line);
                        try
                        {
                            Console.WriteLine(app.Command(line));
                        }
                        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                        {
                            // Only these three exception types print their message with the help;
                            // any other leaves Main, and the using block disposes the app on the
                            // way out.
                            Console.WriteLine(e.Message + Environment.NewLine + App.HELP);
                        }
                    }
                    else
                    {
                        app.Step();
                    }
                }
            }
            return 0;
        }
    }
}
