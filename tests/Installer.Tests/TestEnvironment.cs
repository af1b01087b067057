/*
 * Test base plus a recording processor. Each test instance gets a unique temp folder and an
 * emptied HKCU product key, both removed again on Dispose. RegisterVersion writes a version entry
 * into that key, and RecordingProcessor keeps what an instruction reports and can request an
 * abort.
 */
namespace Installer.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using InstInterface;

    using Microsoft.Win32;

    public class TestEnvironment : IDisposable
    {
        public const string ProductKey = @"SOFTWARE\CyneRex\CN\Nortaria standard";

        public TestEnvironment()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            // With false, DeleteSubKeyTree does not throw when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(ProductKey, false);
        }

        public string Folder { get; }

        public static ProductDescription RegisterVersion(string version, string installDir, string successInstall = "True")
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKey + "\\" + version))
            {
                key.SetValue("InstallDir", installDir);
                key.SetValue("BuildDate", "2020-01-01T00:00:00.0000000");
                key.SetValue("BuildId", "0");
                key.SetValue("SuccessInstall", successInstall);
            }

            // Builds the description from the arguments, not from the registry, with maker, locale
            // and name matching the parts of ProductKey.
            return new ProductDescription { Manufacturer = "CyneRex", Locale = "CN", Name = "Nortaria standard", Version = version, InstallDir = installDir };
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProductKey, false);
            Directory.Delete(this.Folder, true);
        }
    }

    public class RecordingProcessor : IProductInstallInstructionProcessor
    {
        /// <summary>
        /// int.MaxValue means no realistic count of reports ever triggers an abort.
        /// </summary>
        public int AbortAfterReports { get; set; } = int.MaxValue;

        public List<int> Progress { get; } = new List<int>();

        /// <summary>
        /// Null until InstallProcessDone is called, so tests can tell "never finished" from
        /// failure.
        /// </summary>
        public bool? Done { get; private set; }

        public string Error { get; private set; }

        public string ChosenPath { get; set; }

        /// <summary>
        /// With AbortAfterReports 1, this is false before the first report and true from then on.
        /// </summary>
        public bool IsAbortedByUser => this.Progress.Count >= this.AbortAfterReports;

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            this.Progress.Add(progressState);
        }

        public void InstallProcessError(string title, string message)
        {
            this.Error = title + ": " + message;
        }

        public void InstallProcessDone(bool isSuccess)
        {
            this.Done = isSuccess;
        }
    }
}
