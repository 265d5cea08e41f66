/*
 * Holds whether one desktop profile is enabled and the shortcut file names it whitelists.
 */
using System.Collections.Generic;

namespace WallpaperLock.Common
{
    public class DesktopProfile
    {
        public bool Enabled { get; set; }
        public List<string> Whitelist { get; set; } = new();
    }
}
