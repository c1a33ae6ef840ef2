/*
 * Test base that gives each test a fresh temporary folder and a helper that writes values to the
 * machine key. Its Dispose, which xUnit calls after every test, deletes both product keys and the
 * folder. Parallel runs are turned off for the whole assembly because tests share these fixed key
 * paths.
 */
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllaRel.Tests
{
    /// <summary>
    /// Base of the tests that write the product's registry keys or files: removes them afterwards.
    /// </summary>
    public abstract class MachineKey : IDisposable
    {
        protected readonly string TempFolder = Path.Combine(Path.GetTempPath(), "allarel-" + Guid.NewGuid().ToString("N"));

        protected MachineKey()
        {
            Directory.CreateDirectory(TempFolder);
        }

        protected static void SetMachineValue(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Ixnevia"))
            {
                key.SetValue(name, value);
                key.Flush();
            }
        }

        public virtual void Dispose()
        {
            // The false argument makes a missing key no error, so Dispose also works when a test
            // wrote nothing.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Ixnevia", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Ixnevia", false);
            Directory.Delete(TempFolder, true);
        }
    }
}
