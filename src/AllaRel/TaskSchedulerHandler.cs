/*
 * Keeps a single task in the Task Scheduler root folder that relaunches this same executable,
 * passing a /RunningFrom argument that marks the launch as scheduled. RegisterSchedulerTasks
 * builds and registers the definition. UnRegisterSchedulerTasks deletes the task by name, and
 * DoesSchedulerTaskExists looks it up by that same name, so all three must use the same string.
 * Each method opens and disposes its own TaskService, so they share no connection and can be
 * called in any order. A registration failure is also reported as an analytics event.
 */
using Microsoft.Win32.TaskScheduler;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Reflection;

namespace AllaRel
{
    /// <summary>
    /// Registers, removes and probes the single root-folder task named "AllaRel Task" that
    /// relaunches this executable every two hours; every method logs and swallows its own failures.
    /// </summary>
    public class TaskSchedulerHandler
    {
        private static ILogger s_Logger = LogHelper.GetLogger();

        public static void RegisterSchedulerTasks()
        {
            s_Logger.LogInfo("Registering Scheduler task");
            try
            {
                // The using block disposes the scheduler connection even when registration throws
                // partway through.
                using (TaskService ts = new TaskService())
                {
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    // On Vista or later the task runs as SYSTEM at the highest run level, and a
                    // launch that fires while one is still running is skipped rather than queued.
                    // Older systems keep the library defaults for these settings.
                    if (AdminUtil.IsVistaOrHigher())
                    {
                        td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        td.Principal.UserId = "SYSTEM";
                    }
                    td.RegistrationInfo.Description = "Keeps your Ixnevia software up to date.  If this task is disabled or stopped, your Ixnevia software will not be kept up to date, meaning security vulnerabilities that may arise cannot be fixed and features may not work.  This task is uninstalled when the Ixnevia software is uninstalled from your computer.";

                    TimeTrigger tt = new TimeTrigger();
                    tt.Enabled = true;
                    // The start boundary is taken from the local clock at registration, so
                    // registering at 10:00 first runs at 12:00 and then at 14:00. Each
                    // re-registration moves the first run out again.
                    tt.StartBoundary = DateTime.Now.AddHours(2);
                    tt.Repetition.Interval = TimeSpan.FromHours(2);

                    if (!AdminUtil.IsVistaOrHigher()) // XP needs duration
                    {
                        tt.Repetition.Duration = TimeSpan.FromDays(3650);
                    }

                    td.Triggers.Add(tt);

                    // The executable path comes from the running assembly, and the working
                    // directory is whatever directory was current when registering. The task
                    // therefore relaunches exactly this copy from that place.
                    td.Actions.Add(new ExecAction(Assembly.GetExecutingAssembly().Location, "/RunningFrom " + eRunningSource.Schedule.ToString(), Environment.CurrentDirectory));
                    // Register the task in the root folder of the local machine.
                    ts.RootFolder.RegisterTaskDefinition("AllaRel Task", td);
                }
                s_Logger.LogInfo("Successfully Registered scheduler task");
            }
            catch (Exception ex)
            {
                // The report goes out on its own thread, so the error log below is not held up by
                // the network call.
                UpdaterAnalytics.SendAnalyticsAsync(eUpdaterAnalytics.FailedRegisteringSchedualTask);
                s_Logger.LogError("Error Registering tasks to tasks scheduler: " + ex.ToString());
            }
        }

        public static void UnRegisterSchedulerTasks()
        {
            s_Logger.LogInfo("UnRegistering Scheduler tasks");
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // Remove the updater task
                    ts.RootFolder.DeleteTask("AllaRel Task",false);
                }
                s_Logger.LogInfo("Succesfully UnRegistered scheduler task");
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error UnRegistering tasks from tasks scheduler: " + ex.ToString());
            }
        }

        public static Boolean DoesSchedulerTaskExists()
        {
            s_Logger.LogInfo("Checking if scheduler task exists");
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // The name is used as a regex, so any task whose name contains "AllaRel Task"
                    // also counts as a match.
                    TaskCollection tasks = ts.RootFolder.GetTasks(new System.Text.RegularExpressions.Regex("AllaRel Task"));
                    // A null or empty collection falls through to the false return below.
                    if (tasks != null && tasks.Count > 0)
                    {
                        s_Logger.LogInfo("Scheduler task found");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error Checking if scheduler task exists: " + ex.ToString());
            }
            // This point is reached both when nothing matched and after a logged exception, so a
            // caller cannot tell a missing task from a failed check.
            s_Logger.LogInfo("No Scheduler tasks found");
            return false;
        }
    }
}
