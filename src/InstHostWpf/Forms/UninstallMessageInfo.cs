/*
 * Carries a single flag telling whether uninstall mode is on.
 */
namespace InstHostWpf.Forms
{
    public struct UninstallMessageInfo
    {
        public bool IsUninstallMode { get; set; }
    }
}
