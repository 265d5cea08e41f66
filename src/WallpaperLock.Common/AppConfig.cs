using System.Collections.Generic;

namespace WallpaperLock.Common
{
    public class AppConfig
    {
        private readonly Dictionary<string, DesktopProfile> _desktopProfiles = new();

        public string PasswordHash { get; set; } = "";
        public string PasswordSalt { get; set; } = "";

        /// <summary>
        /// Returns the desktop profile kept under this name ("*" is the one for every user),
        /// creating it the first time, so what is set on it stays in the config.
        /// </summary>
        public DesktopProfile GetDesktopProfile(string name)
        {
            if (!_desktopProfiles.TryGetValue(name, out var profile))
            {
                profile = new DesktopProfile();
                _desktopProfiles[name] = profile;
            }
            return profile;
        }
    }
}
