/*
 * Tests ProductInstruction install, update and uninstall against the temp folder and the HKCU
 * product key. A RecordingProcessor captures progress, final result and error, and each test gets
 * a fresh instruction and processor.
 */
namespace Installer.Tests
{
    using System;
    using System.IO;

    using InstInterface;

    using Instructions;

    using Microsoft.Win32;

    using Xunit;

    public class InstructionTests : TestEnvironment
    {
        private readonly RecordingProcessor processor = new RecordingProcessor();

        private readonly ProductInstruction instruction;

        public InstructionTests()
        {
            this.instruction = new ProductInstruction { InstructionProcessor = this.processor };
        }

        /// <summary>
        /// Where a fresh install is expected: the base folder plus three fixed parts ending in the
        /// version 1.0.0.0.
        /// </summary>
        private string InstallDir => Path.Combine(this.Folder, "CN", "Nortaria standard", "1.0.0.0");

        /// <summary>
        /// Reads one value under the version's key; null when the key or value is missing, so
        /// asserts can test absence.
        /// </summary>
        private static object KeyValue(string version, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProductKey + "\\" + version))
            {
                return key?.GetValue(name);
            }
        }

        [Fact]
        public void InstallCopiesPayloadIntoVersionFolderAndRegistersIt()
        {
            this.instruction.Install(this.Folder);

            Assert.True(this.processor.Done);
            Assert.True(File.Exists(Path.Combine(this.InstallDir, "readme.txt")));
            // The last progress report must be 100.
            Assert.Equal(100, this.processor.Progress[this.processor.Progress.Count - 1]);
            Assert.Equal(this.InstallDir, KeyValue("1.0.0.0", "InstallDir"));
            Assert.Equal("True", KeyValue("1.0.0.0", "SuccessInstall"));
        }

        [Fact]
        public void InstallAbortedMidwayRemovesCopiedFilesAndReportsFailure()
        {
            // IsAbortedByUser turns true once one progress report has arrived, so the install must
            // stop after its first step.
            this.processor.AbortAfterReports = 1;

            this.instruction.Install(this.Folder);

            Assert.False(this.processor.Done);
            // No file may remain anywhere under the base folder after the rollback.
            Assert.Empty(Directory.GetFiles(this.Folder, "*", SearchOption.AllDirectories));
            // The key stays with SuccessInstall "False", which the loader tests treat as not
            // installed.
            Assert.Equal("False", KeyValue("1.0.0.0", "SuccessInstall"));
        }

        [Fact]
        public void InstallWithoutFolderReportsError()
        {
            this.instruction.Install(null);

            // A null Done shows InstallProcessDone was never called; only the error path ran.
            Assert.Null(this.processor.Done);
            Assert.StartsWith("安装出错", this.processor.Error);
        }

        [Fact]
        public void UpdateInstallsBesideOldVersionAndRemovesIt()
        {
            string oldDir = Path.Combine(this.Folder, "CN", "Nortaria standard", "0.9.0.0");
            Directory.CreateDirectory(oldDir);
            string externalAssemblies = Path.Combine(this.Folder, "ea");
            Directory.CreateDirectory(externalAssemblies);
            File.WriteAllText(Path.Combine(externalAssemblies, "plugin.dll"), "x");
            // With this status and UpdatedProduct set, Install gets no folder yet must succeed,
            // unlike the plain install given null above.
            this.instruction.Status = ProductInstructionStatusEnum.UpdateOnlyModeAuth;
            this.instruction.UpdatedProduct = RegisterVersion("0.9.0.0", oldDir);
            this.instruction.OldExternalAssembliesPath = externalAssemblies;

            this.instruction.Install(null);

            Assert.True(this.processor.Done);
            Assert.True(File.Exists(Path.Combine(this.InstallDir, "Progs", "ExternalAssemblies", "plugin.dll")));
            Assert.False(Directory.Exists(oldDir));
            // Both the old version's folder and its registry key must be gone afterwards.
            Assert.Null(Registry.CurrentUser.OpenSubKey(ProductKey + "\\0.9.0.0"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UninstallRemovesPayloadAndKeyAndHonoursOptions(bool deleteAll)
        {
            this.instruction.Install(this.Folder);
            string log = Path.Combine(this.InstallDir, "app.log");
            // app.log is not part of the payload, so it shows whether the program-files option
            // deletes more than installed files.
            File.WriteAllText(log, "x");
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyneRex", "Nortaria standard");
            Directory.CreateDirectory(appData);
            this.instruction.UninstallIsDeleteFromProgramFiles = deleteAll;
            this.instruction.UninstallIsDeleteFromAppData = deleteAll;

            try
            {
                this.instruction.Uninstall();

                Assert.True(this.processor.Done);
                Assert.False(File.Exists(Path.Combine(this.InstallDir, "readme.txt")));
                Assert.Equal(!deleteAll, File.Exists(log));
                Assert.Equal(!deleteAll, Directory.Exists(appData));
                Assert.Null(Registry.CurrentUser.OpenSubKey(ProductKey + "\\1.0.0.0"));
            }
            finally
            {
                // The roaming AppData folder lies outside the temp folder that Dispose removes, so
                // the test deletes it itself.
                if (Directory.Exists(appData))
                {
                    Directory.Delete(appData, true);
                }
            }
        }
    }
}
