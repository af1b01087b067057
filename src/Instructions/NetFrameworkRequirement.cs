/*
 * Requirement met when the local machine's .NET Framework 4 registry key holds an integer Release
 * value at or above a fixed minimum; a missing key or non-integer value leaves IsAvailable false.
 */
namespace Instructions
{
    using InstInterface.Requirements;

    using Microsoft.Win32;

    public class NetFrameworkRequirement : ProductRequirement
    {
        public NetFrameworkRequirement()
        {
            this.WarningText = "需要 .NET Framework 4.8。";
            this.ExternalLink = "https://dotnet.microsoft.com/download/dotnet-framework/net48";
        }

        public override void Define()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                this.IsAvailable = key?.GetValue("Release") is int release && release >= 528040;
            }
        }
    }
}
