using System;
using System.Collections.Generic;
using System.IO;

namespace WallpaperLock.Common
{
    public static class AppScanner
    {
        /// <summary>
        /// Maps each shortcut's file name (e.g. "Google Chrome.lnk") to its full path, for every
        /// .lnk under the all-users and the current user's Start Menu, subfolders included.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ScanStartMenuShortcuts()
        {
            var shortcuts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var root in new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.ApplicationData })
            {
                var startMenu = Path.Combine(Environment.GetFolderPath(root), "Microsoft", "Windows", "Start Menu");
                if (!Directory.Exists(startMenu))
                    continue;
                foreach (var lnk in Directory.GetFiles(startMenu, "*.lnk", SearchOption.AllDirectories))
                    shortcuts[Path.GetFileName(lnk)] = lnk;
            }
            return shortcuts;
        }
    }
}
