namespace Calvarex.Drawer.Main.Properties
{
    /// <summary>
    /// The program's user settings; it holds none of its own (window state and recent files are appSettings).
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    }
}
