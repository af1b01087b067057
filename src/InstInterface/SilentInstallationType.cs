/*
 * Silent install modes, chosen by name from the /type argument, ignoring case.
 */
namespace InstInterface
{
    public enum SilentInstallationType
    {
        Standalone,
        Updater
    }
}
