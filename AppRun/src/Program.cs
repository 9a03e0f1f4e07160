/*
 * Waits the number of seconds given after -d, then starts the program named after -f, passing the
 * argument after -cl as its command line. Each flag must match exactly, and its value is the
 * argument right after it.
 */
using System;
using System.Diagnostics;

namespace AppRun
{
    class Program
    {
        private static void Main(string[] args)
        {
            // The delay is in seconds, so "-d 5" sleeps 5000 ms; with no -d it waits 0 ms.
            System.Threading.Thread.Sleep(GetDelay(args) * 1000);
            Process.Start(GetFilePath(args), GetCommandLineArguments(args));
        }

        private static string GetFilePath(string[] args)
        {
            var iFile = PositionOfCommandLineArg(args, "-f");
            if (iFile < 0)
            {
                return null;
            }

            return args[iFile+1];
        }

        private static string GetCommandLineArguments(string[] args)
        {
            var icl = PositionOfCommandLineArg(args, "-cl");
            if (icl < 0)
            {
                return null;
            }

            return args[icl + 1];
        }

        private static int GetDelay(string[] args)
        {
            var id = PositionOfCommandLineArg(args, "-d");
            if (id < 0)
            {
                return 0;
            }

            // Convert.ToInt32 throws FormatException on non-numeric text such as "-d abc".
            return Convert.ToInt32(args[id + 1]);
        }

        private static int PositionOfCommandLineArg(string[] args, string optionToFind)
        {
            if (args == null || args.Length == 0)
            {
                return -1;
            }

            // The first match is returned, so a repeated flag uses its earliest value.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == optionToFind) { return i; }
            }

            return -1;
        }
    }
}
