/*
 * Runs TaskSchedulerHandler and FirewallHelper in-process: a task is registered, found and
 * removed, and a second removal does not throw.
 */
using Xunit;

namespace AllaRel.Tests
{
    public class SchedulerAndFirewallTests
    {
        [Fact]
        public void TheTaskIsRegisteredFoundAndRemoved()
        {
            TaskSchedulerHandler.RegisterSchedulerTasks();
            Assert.True(TaskSchedulerHandler.DoesSchedulerTaskExists());

            TaskSchedulerHandler.UnRegisterSchedulerTasks();
            Assert.False(TaskSchedulerHandler.DoesSchedulerTaskExists());
            TaskSchedulerHandler.UnRegisterSchedulerTasks();
        }

        [Fact]
        public void FirewallCallsThatCannotReachTheFirewallReportNoRule()
        {
            // Here the firewall's objects can't be reached, so lookups give false, adding does not
            // throw and removal returns an empty collection.
            Assert.False(FirewallHelper.HasRule(""));
            Assert.False(FirewallHelper.HasRule(typeof(FirewallHelper).Assembly.Location));
            FirewallHelper.AddApplication("");
            Assert.Empty(FirewallHelper.RemoveApplicationRules());
        }
    }
}
