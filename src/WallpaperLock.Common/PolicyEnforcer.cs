/*
 * Writes and removes the registry values that fix the desktop wallpaper and lock-screen image on a
 * Windows machine, sets the current user's wallpaper through a user32 call, and reads the live
 * wallpaper path back for comparison. ApplyMachinePolicy and RemovePolicy work on
 * HKEY_LOCAL_MACHINE keys, so they need rights to write there, while ApplyUserWallpaper touches
 * only the current user's hive. RemovePolicy clears only the lock flags, the status values and the
 * Settings page hiding, so the image paths that ApplyMachinePolicy wrote stay in place.
 * CurrentWallpaperMatches lets a caller test whether the user wallpaper still equals an expected
 * path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace WallpaperLock.Common
{
    public static class PolicyEnforcer
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// Action code that sets the desktop wallpaper from the string passed as lpvParam.
        /// </summary>
        private const int SPI_SETDESKWALLPAPER = 0x14;
        private const int SPIF_UPDATEINIFILE = 0x01;
        /// <summary>
        /// Combined as 0x03 in ApplyUserWallpaper, these flags save the new wallpaper to the user
        /// profile and broadcast the setting change so running windows refresh.
        /// </summary>
        private const int SPIF_SENDCHANGE = 0x02;

        public static void ApplyMachinePolicy(string wallpaperPath, string lockScreenPath)
        {
            // CreateSubKey opens the key or creates it when absent, so the policy can be written
            // on a machine that never had it; the lock flag and the path are written together so
            // the lock points at the given image.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\ActiveDesktop"))
            {
                key.SetValue("NoChangingWallPaper", 1, RegistryValueKind.DWord);
                key.SetValue("Wallpaper", wallpaperPath, RegistryValueKind.String);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
            {
                key.SetValue("NoChangingWallpaper", 1, RegistryValueKind.DWord);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization"))
            {
                key.SetValue("LockScreenImage", lockScreenPath, RegistryValueKind.String);
                key.SetValue("NoChangingLockScreen", 1, RegistryValueKind.DWord);
            }
            // The same image paths go into both the Path and the Url values, and each image's
            // status is set to 1.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PersonalizationCSP"))
            {
                key.SetValue("LockScreenImagePath", lockScreenPath, RegistryValueKind.String);
                key.SetValue("LockScreenImageUrl", lockScreenPath, RegistryValueKind.String);
                key.SetValue("LockScreenImageStatus", 1, RegistryValueKind.DWord);
                key.SetValue("DesktopImagePath", wallpaperPath, RegistryValueKind.String);
                key.SetValue("DesktopImageUrl", wallpaperPath, RegistryValueKind.String);
                key.SetValue("DesktopImageStatus", 1, RegistryValueKind.DWord);
            }
            // Reopens the Explorer policy key from above to hide the background and lock-screen
            // pages of the Settings app.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
            {
                key.SetValue("SettingsPageVisibility", "hide:personalization-background;personalization-lockscreen", RegistryValueKind.String);
            }
        }

        public static void ApplyUserWallpaper(string wallpaperPath)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
            {
                key.SetValue("Wallpaper", wallpaperPath, RegistryValueKind.String);
                // This key stores its style values as strings, and they are written before the
                // call below so they are in place when the wallpaper is reapplied.
                key.SetValue("WallpaperStyle", "10", RegistryValueKind.String);
                key.SetValue("TileWallpaper", "0", RegistryValueKind.String);
            }
            // The boolean result is not checked, so if the call fails the registry values above
            // stay written and no error is raised.
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaperPath, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
        }

        public static void RemovePolicy()
        {
            // Passing false to DeleteValue makes a missing value a no-op, so running this twice or
            // before any Apply call does not throw, though CreateSubKey still creates any key that
            // did not exist.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\ActiveDesktop"))
            {
                key.DeleteValue("NoChangingWallPaper", false);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
            {
                key.DeleteValue("NoChangingWallpaper", false);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization"))
            {
                key.DeleteValue("NoChangingLockScreen", false);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\PersonalizationCSP"))
            {
                key.DeleteValue("LockScreenImageStatus", false);
                key.DeleteValue("DesktopImageStatus", false);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer"))
            {
                key.DeleteValue("SettingsPageVisibility", false);
            }
        }

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetDeskWallpaper(int uAction, int uParam, StringBuilder lpvParam, int fuWinIni);

        public static bool CurrentWallpaperMatches(string expectedPath)
        {
            // A capacity of 260 matches MAX_PATH, the classic Windows path length limit.
            var current = new StringBuilder(260);
            // 0x0073 asks for the current wallpaper path; the return value is ignored, so on
            // failure the buffer stays empty and the empty path never equals a non-empty
            // expected path.
            GetDeskWallpaper(0x0073, current.Capacity, current, 0);
            var path = current.ToString();
            // Case is ignored because Windows paths are case-insensitive, so C:\Img\A.jpg matches
            // c:\img\a.jpg.
            return string.Equals(path, expectedPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
