/*
 * Entry point of the updater. It first takes the launch source from the arguments. With /Uninstall
 * it removes the scheduled tasks, the firewall rules and the saved updates info, then exits with
 * 0. Otherwise it needs InstallFolder and CurrentVersion from the machine key, registers the task
 * if it is missing, allows the browser exe of the current version through the firewall and
 * verifies file signatures. The exit code is 0 on success and 1 when the install values are
 * missing or any file fails.
 */
using AllaRel.DllVerification;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace AllaRel
{
    /// <summary>
    /// AllaRel.exe [/RunningFrom &lt;source&gt;] [/Uninstall]; the scheduled task runs it with
    /// "/RunningFrom Schedule".
    /// </summary>
    public class Program
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public static int Main(string[] args)
        {
            CultureHelper.SetDefaultCultureIfRelevant();

            // IndexOf gives -1 when the switch is absent, making sourceAt 0, and a trailing switch
            // makes sourceAt equal args.Length; for "/RunningFrom Schedule" sourceAt is 1.
            int sourceAt = Array.IndexOf(args, "/RunningFrom") + 1;
            eRunningSource source;
            // Enum.TryParse also accepts numeric text such as "7", which IsDefined then rejects;
            // every failed case falls back to Manual.
            if (sourceAt == 0 || sourceAt >= args.Length || !Enum.TryParse(args[sourceAt], out source) || !Enum.IsDefined(typeof(eRunningSource), source))
                source = eRunningSource.Manual;
            s_Logger.LogInfo("Running from {0}", source);

            if (Array.IndexOf(args, "/Uninstall") >= 0)
            {
                TaskSchedulerHandler.UnRegisterSchedulerTasks();
                FirewallHelper.RemoveApplicationRules();
                dtoSMUpdatesInfo.Clear();
                return 0;
            }

            // The using block disposes info on each of its three return paths.
            using (var info = new UpdaterIxneviaInfo())
            {
                if (string.IsNullOrEmpty(info.InstallFolder) || string.IsNullOrEmpty(info.CurrentVersion))
                {
                    s_Logger.LogError("Ixnevia is not installed: InstallFolder or CurrentVersion is missing");
                    return 1;
                }

                if (!TaskSchedulerHandler.DoesSchedulerTaskExists())
                    TaskSchedulerHandler.RegisterSchedulerTasks();

                FirewallHelper.AddApplication(Path.Combine(info.InstallFolder, info.CurrentVersion, "IxneviaBrowser.exe"));

                if (!new SignatureVerifier(info).Verify(out List<string> failed))
                {
                    s_Logger.LogError("Signature verification failed: {0}", string.Join(", ", failed));
                    return 1;
                }
                return 0;
            }
        }
    }
}
