// Stand-in for the Windows Task Scheduler's managed wrapper (Microsoft.Win32.TaskScheduler), which
// works only on Windows: just what TaskSchedulerHandler calls. Each registered task is one text file,
// holding its action, trigger, description and principal, in one folder under the user's local
// application data, so that a later process sees it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskInstancesPolicy
    {
        IgnoreNew = 2
    }

    public enum TaskRunLevel
    {
        Highest = 1
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler"));

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>
        /// Does nothing in this stub, unlike the library's TaskService, which releases its
        /// connection to the Task Scheduler when disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TaskDefinition
    {
        public TaskSettings Settings { get; } = new TaskSettings();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();
        public List<TimeTrigger> Triggers { get; } = new List<TimeTrigger>();
        public List<ExecAction> Actions { get; } = new List<ExecAction>();
    }

    public class TaskSettings
    {
        public TaskInstancesPolicy MultipleInstances { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
        public string UserId { get; set; }
    }

    public class TaskRegistrationInfo
    {
        public string Description { get; set; }
    }

    public class RepetitionPattern
    {
        public TimeSpan Interval { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class TimeTrigger
    {
        public bool Enabled { get; set; }
        public DateTime StartBoundary { get; set; }
        public RepetitionPattern Repetition { get; } = new RepetitionPattern();

        public override string ToString() => $"Trigger: at {StartBoundary:s}, every {Repetition.Interval}, for {Repetition.Duration}, enabled {Enabled}";
    }

    public class ExecAction
    {
        private readonly string _path, _arguments, _workingDirectory;

        public ExecAction(string path, string arguments, string workingDirectory)
        {
            _path = path;
            _arguments = arguments;
            _workingDirectory = workingDirectory;
        }

        public override string ToString() => $"Action: \"{_path}\" {_arguments} (in {_workingDirectory})";
    }

    /// <summary>
    /// The names of the tasks found.
    /// </summary>
    public class TaskCollection : List<string>
    {
    }

    public class TaskFolder
    {
        private readonly string _folder;

        internal TaskFolder(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Returns nothing, unlike the library, whose RegisterTaskDefinition returns the registered
        /// Task.
        /// </summary>
        public void RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var lines = definition.Actions.Select(a => a.ToString()).Concat(definition.Triggers.Select(t => t.ToString())).ToList();
            lines.Add("Description: " + definition.RegistrationInfo.Description);
            lines.Add($"Principal: {definition.Principal.UserId} {definition.Principal.RunLevel}");
            Directory.CreateDirectory(_folder);
            File.WriteAllLines(TaskFile(path), lines);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            if (File.Exists(TaskFile(name)))
                File.Delete(TaskFile(name));
            else if (exceptionOnNotExists)
                throw new FileNotFoundException("No such task", name);
        }

        /// <summary>
        /// Gives the matching task names as strings, whereas the library's TaskCollection holds
        /// Task objects.
        /// </summary>
        public TaskCollection GetTasks(Regex filter)
        {
            var tasks = new TaskCollection();
            if (Directory.Exists(_folder))
                tasks.AddRange(Directory.GetFiles(_folder, "*.task").Select(Path.GetFileNameWithoutExtension).Where(name => filter.IsMatch(name)));
            return tasks;
        }

        private string TaskFile(string name) => Path.Combine(_folder, name + ".task");
    }
}
