namespace BelbeTia.Properties
{
    /// <summary>
    /// The application's settings: its name, its "major.minor" version (AppHost.VersionFloat parses
    /// it), the build figures a build server fills in, the affiliate override and the product year.
    /// </summary>
    public class Settings
    {
        private static readonly Settings s_default = new Settings();

        public static Settings Default
        {
            get { return s_default; }
        }

        public string AppName { get; set; } = "Picolino";
        public string AppVersion { get; set; } = "1.0";
        public string HudsonBuildID { get; set; } = "";
        public string HudsonBuildNumber { get; set; } = "";
        public string HudsonSVNRevision { get; set; } = "";
        public string OverrideAffiliate { get; set; } = "";
        public string Year { get; set; } = "2012";
    }
}
