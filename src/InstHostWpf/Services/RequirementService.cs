/*
 * Checks the system requirements of a set of products and, when any requirement needs a reboot,
 * restarts the machine. Callers set Soft and NoAddSoftware on the single shared instance,
 * subscribe to Defined and call Define. DefineRequirements gathers each product's requirements
 * without duplicates, evaluates each one and notifies Defined. If a reboot is needed, it records a
 * timestamp in the registry, enables the shutdown privilege, asks Windows to restart and exits the
 * process. ContainsMissing and Requirements expose the results.
 */
using InstInterface;
using InstInterface.Requirements;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

namespace InstHostWpf.Services
{
    internal class RequirementService
    {
        /// <summary>
        /// Invoked after evaluation and before any reboot, so listeners see the results even when
        /// the process is about to exit.
        /// </summary>
        public Action Defined;

        public bool NoAddSoftware { get; set; }

        public List<IProductInstallInstruction> Soft { get; set; }

        public bool ContainsMissing
        {
            get
            {                
                // True when at least one requirement is unavailable; an empty list gives false.
                return Requirements.Select(req => req.IsAvailable).Contains(false);
            }
        }

        public bool NeedReboot { get; set; }

        public List<ProductRequirement> Requirements { get; } = new List<ProductRequirement>();

        #region Singleton and Constructor

        private static RequirementService instance;

        private RequirementService()
        {

        }

        /// <summary>
        /// Creates the shared instance on the first call and returns the same one afterwards.
        /// </summary>
        public static RequirementService GetInstance()
        {
            if (instance == null)
                instance = new RequirementService();
            return instance;
        }

        #endregion

        public void Define()
        {
            DefineRequirements();
        }

        private void DefineRequirements()
        {
            if (Soft != null)
            {
                // Clears earlier results so Define can run again on the same list.
                Requirements.Clear();
            }
            bool globalBreak = false;
            foreach (IProductInstallInstruction product in Soft)
            {
                if (globalBreak)
                {
                    break;
                }
                foreach (var item in product.GetRequirements())
                {
                    // Contains uses ProductRequirement's equality, so a requirement shared by
                    // several products is evaluated once; NoAddSoftware is copied in before Define
                    // evaluates it.
                    if (!Requirements.Contains(item))
                    {
                        item.NoAddSoftware = NoAddSoftware;
                        item.Define();
                        Requirements.Add(item);
                        // BreakProcess stops collection entirely, so no later requirement of this
                        // product or any following product is evaluated.
                        if (item.BreakProcess)
                        {
                            globalBreak = true;
                            break;
                        }
                    }
                }
            }

            foreach (var req in Requirements)
            {
                if (req.NeedReboot)
                {
                    // Only ever set to true here; a true value from an earlier run or set by a
                    // caller is kept.
                    NeedReboot = true;
                    break;
                }
            }

            DefinedCall();
            if (NeedReboot)
            {
                NeedRebootToRegistry();
                SetPriv();
                // Restart after a 10-second timeout without forcing applications closed; this
                // needs the shutdown privilege that SetPriv enables just before.
                InitiateSystemShutdown(null, null, 10, false, true);
                // Exits at once so the installer does not keep running while the shutdown counts
                // down.
                Environment.Exit(0);
            }
        }

        private void DefinedCall()
        {
            if (Defined != null)
            {
                Defined();
            }
        }

        private void NeedRebootToRegistry()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                if (key != null)
                {
                    var subKeys = key.GetSubKeyNames();
                    RegistryKey vendorKey = subKeys.Contains("CyneRex")
                        ? key.OpenSubKey("CyneRex", true)
                        : key.CreateSubKey("CyneRex");
                    if (vendorKey != null)
                    {
                        // ToBinary encodes the current time as a long that DateTime.FromBinary can
                        // turn back into a DateTime.
                        vendorKey.SetValue("NeedReboot", DateTime.Now.ToBinary());
                        vendorKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("与重启程序相关的注册表项" + ex.ToString(), ex);
            }
        }

        internal const int SE_PRIVILEGE_ENABLED = 0x2;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Sequential layout with Pack = 1 gives the native token-privileges shape for a single
        /// entry: a count, an 8-byte LUID, then the attribute flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("advapi32.dll", EntryPoint = "InitiateSystemShutdown")]
        private static extern int InitiateSystemShutdown(
        string lpMachineName,
        string lpMessage,
        int dwTimeout,
        bool bForceAppsClosed,
        bool bRebootAfterShutdown);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr h);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// Opens the current process token with query and adjust rights, looks up the LUID of the
        /// shutdown privilege, enables it and closes the token handle; any exception is only
        /// logged.
        /// </summary>
        private void SetPriv()
        {
            try
            {
                IntPtr htok = IntPtr.Zero;
                var tokPriv1Luid = new TokPriv1Luid();
                if (OpenProcessToken(GetCurrentProcess(),
                  TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES, ref htok))
                {
                    tokPriv1Luid.Count = 1;
                    tokPriv1Luid.Attr = SE_PRIVILEGE_ENABLED;
                    tokPriv1Luid.Luid = 0;
                    LookupPrivilegeValue(null, SE_SHUTDOWN_NAME,
                      ref tokPriv1Luid.Luid);
                    AdjustTokenPrivileges(htok, false, ref tokPriv1Luid, 0,
                      IntPtr.Zero, IntPtr.Zero);
                    CloseHandle(htok);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("设置应用权限" + ex.ToString(), ex);
            }
        }

    }
}
