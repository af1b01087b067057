/*
 * Holds one shared settings instance whose Uninstall flag the /uninstall argument sets.
 */
namespace InstHost
{
    public class AppSettings
    {
        public static AppSettings Instance { get; } = new AppSettings();

        public bool Uninstall { get; set; }
    }
}
