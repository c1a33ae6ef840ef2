/*
 * Runs the built executable as a separate Mono process against registry values that the test
 * writes. It checks the exit code, the stderr log and whether the scheduled task exists. Dispose
 * first removes any task a run registered, then lets MachineKey clear the keys and the folder.
 */
using AllaRel.DllVerification;
using System;
using System.Diagnostics;
using Xunit;

namespace AllaRel.Tests
{
    public class ProgramTests : MachineKey
    {
        /// <summary>
        /// Runs the built AllaRel.exe under Mono, as the scheduled task does, and gives its exit
        /// code and log.
        /// </summary>
        private static Tuple<int, string> Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", $"\"{typeof(Program).Assembly.Location}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Reading stderr to the end before WaitForExit keeps the child from blocking on a
                // full pipe while the test waits.
                string log = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, log);
            }
        }

        public override void Dispose()
        {
            TaskSchedulerHandler.UnRegisterSchedulerTasks();
            base.Dispose();
        }

        [Fact]
        public void AScheduledRunRegistersTheTaskAndReportsTheUnsignedFiles()
        {
            SetMachineValue("InstallFolder", TempFolder);
            SetMachineValue("CurrentVersion", "0.304.0.11");

            var run = Run("/RunningFrom Schedule");
            Assert.Equal(1, run.Item1);
            Assert.Contains("Running from Schedule", run.Item2);
            // The install folder is empty, so each file SignatureHelper lists fails and is logged,
            // in order, joined by a comma and a space.
            Assert.Contains(string.Join(", ", SignatureHelper.VerificationFiles), run.Item2);
            Assert.True(TaskSchedulerHandler.DoesSchedulerTaskExists());

            Assert.Equal(0, Run("/Uninstall").Item1);
            Assert.False(TaskSchedulerHandler.DoesSchedulerTaskExists());
        }

        [Fact]
        public void WithoutAnInstallFolderItStopsBeforeRegisteringTheTask()
        {
            SetMachineValue("CurrentVersion", "0.304.0.11");

            // Without InstallFolder, Main returns 1 before it checks the task, so no task is left
            // behind.
            Assert.Equal(1, Run("/RunningFrom Schedule").Item1);
            Assert.False(TaskSchedulerHandler.DoesSchedulerTaskExists());
        }
    }
}
