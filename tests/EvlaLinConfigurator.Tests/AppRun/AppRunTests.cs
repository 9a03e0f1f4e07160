/*
 * Runs the built launcher as a separate process and checks that the program it starts runs, gets
 * its arguments and starts at the right time. RunAndWaitForFile starts AppRun.exe, waits up to 20
 * s for it to exit, then polls the file that the started shell writes and returns the time since
 * launch. The two tests pass a shell command through AppRun's options, one with "-d 1", and
 * compare that time to one second.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace EvlaLinConfigurator.Tests.AppRun
{
    /// <summary>
    /// Starts the built AppRun.exe as its users do and watches the program it starts.
    /// </summary>
    public class AppRunTests
    {
        private static string AppRunExe
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppRun.exe"); }
        }

        private static TimeSpan RunAndWaitForFile(string Args, string File)
        {
            var watch = Stopwatch.StartNew();
            var isMono = Type.GetType("Mono.Runtime") != null;
            // Under Mono, a .exe cannot be started directly, so "mono" is run with the quoted
            // launcher path as its first argument and the options after it.
            var start = new ProcessStartInfo(isMono ? "mono" : AppRunExe, (isMono ? "\"" + AppRunExe + "\" " : "") + Args)
            {
                UseShellExecute = false
            };
            using (var proc = Process.Start(start))
            {
                Assert.True(proc.WaitForExit(20000));
            }
            // The shell's ">" creates the file before "echo" writes to it, and the shell can still
            // be running after AppRun has exited. Waiting for non-blank text avoids reading an
            // empty file.
            while (!System.IO.File.Exists(File) || System.IO.File.ReadAllText(File).Trim() == "")
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "the started program never wrote its file");
                Thread.Sleep(20);
            }
            return watch.Elapsed;
        }

        [Fact]
        public void StartsTheProgramWithItsArgumentsAfterTheDelay()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            var elapsed = RunAndWaitForFile("-d 1 -f /bin/sh -cl \"-c 'echo started > " + file + "'\"", file);

            Assert.Equal("started", File.ReadAllText(file).Trim());
            // The stopwatch starts before launch, so the elapsed time includes the delay and the
            // shell's run. With "-d 1" it must be at least one second.
            Assert.True(elapsed >= TimeSpan.FromSeconds(1), "started before the delay: " + elapsed);
            File.Delete(file);
        }

        [Fact]
        public void WithoutDelayStartsAtOnce()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            var elapsed = RunAndWaitForFile("-f /bin/sh -cl \"-c 'echo now > " + file + "'\"", file);

            Assert.Equal("now", File.ReadAllText(file).Trim());
            // Without "-d", the whole run is expected to take under one second.
            Assert.True(elapsed < TimeSpan.FromSeconds(1), "took " + elapsed);
            File.Delete(file);
        }
    }
}
