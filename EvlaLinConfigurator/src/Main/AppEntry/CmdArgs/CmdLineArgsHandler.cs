namespace EvlaLinConfigurator.Main.AppEntry.CmdArgs
{
    using System;

    /// <summary>
    /// The command line. A path opens that settings file in a tab (as a file association passes
    /// it); "/program &lt;package&gt;" writes a settings package, with its firmware, into the next
    /// controller plugged in and ends the program with the result; "/close" asks a running
    /// instance to close. Switches may start with '/' or '-' and ignore case.
    /// </summary>
    public static partial class CmdLineArgsHandler
    {
        internal enum Command
        {
            /// <summary>No arguments.</summary>
            None,
            OpenFile,
            Program,
            Close,
            /// <summary>A switch without the path it needs.</summary>
            Invalid
        }

        private const string PROGRAM_SWITCH = "program";
        private const string CLOSE_SWITCH = "close";

        /// <summary>
        /// What the arguments ask for, and the file they name.
        /// </summary>
        internal static Command Parse(string[] args, out string FilePath)
        {
            FilePath = null;
            if (args == null || args.Length == 0)
            {
                return Command.None;
            }

            if (IsSwitch(args[0], PROGRAM_SWITCH))
            {
                if (args.Length < 2)
                {
                    return Command.Invalid;
                }

                FilePath = args[1];
                return Command.Program;
            }

            if (IsSwitch(args[0], CLOSE_SWITCH))
            {
                return Command.Close;
            }

            FilePath = args[0];
            return Command.OpenFile;
        }

        /// <summary>
        /// True for a command that only a running instance can carry out; a first instance that
        /// is given one has nothing to do.
        /// </summary>
        public static bool IsSecondInstanceCommand(string[] args)
        {
            string FilePath;
            return Parse(args, out FilePath) == Command.Close;
        }

        private static bool IsSwitch(string Arg, string Name)
        {
            return Arg.Length > 1
                && (Arg[0] == '/' || Arg[0] == '-')
                && string.Equals(Arg.Substring(1), Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
