/*
 * Tests the policy calls against the real registry. The machine test applies the HKLM values,
 * reads them back, then removes them. The user test checks the HKCU desktop wallpaper values and
 * the case-insensitive match. Image paths are unique /tmp strings that are only compared, never
 * created.
 */
using Microsoft.Win32;
using WallpaperLock.Common;
using Xunit;

namespace WallpaperLock.Tests;

public class PolicyEnforcerTests
{
    private const string ActiveDesktop = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\ActiveDesktop";
    private const string Personalization = @"SOFTWARE\Policies\Microsoft\Windows\Personalization";
    private const string Csp = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PersonalizationCSP";
    private const string Explorer = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";

    /// <summary>
    /// Returns null when either the key or the value is missing, which the removal checks rely on.
    /// </summary>
    private static object? Machine(string key, string name)
    {
        using var opened = Registry.LocalMachine.OpenSubKey(key);
        return opened?.GetValue(name);
    }

    [Fact]
    public void MachinePolicyIsAppliedThenRemovedKeepingImagePaths()
    {
        var wallpaper = "/tmp/wall-" + Guid.NewGuid().ToString("N") + ".png";
        var lockScreen = "/tmp/lock-" + Guid.NewGuid().ToString("N") + ".png";
        // Each flag should read 1 while the policy is on and be gone after removal.
        var flags = new[] { (ActiveDesktop, "NoChangingWallPaper"), (Explorer, "NoChangingWallpaper"), (Personalization, "NoChangingLockScreen"), (Csp, "LockScreenImageStatus"), (Csp, "DesktopImageStatus") };
        // These image path values should stay after removal: removing the policy lifts the locks
        // without clearing the chosen images.
        var paths = new[] { (ActiveDesktop, "Wallpaper", wallpaper), (Personalization, "LockScreenImage", lockScreen), (Csp, "LockScreenImagePath", lockScreen), (Csp, "LockScreenImageUrl", lockScreen), (Csp, "DesktopImagePath", wallpaper), (Csp, "DesktopImageUrl", wallpaper) };

        PolicyEnforcer.ApplyMachinePolicy(wallpaper, lockScreen);
        foreach (var (key, name) in flags)
            Assert.Equal(1, Machine(key, name));
        Assert.Equal("hide:personalization-background;personalization-lockscreen", Machine(Explorer, "SettingsPageVisibility"));
        foreach (var (key, name, path) in paths)
            Assert.Equal(path, Machine(key, name));

        PolicyEnforcer.RemovePolicy();
        // The second call checks that removing an already removed policy does not throw.
        PolicyEnforcer.RemovePolicy();
        foreach (var (key, name) in flags)
            Assert.Null(Machine(key, name));
        Assert.Null(Machine(Explorer, "SettingsPageVisibility"));
        foreach (var (key, name, path) in paths)
            Assert.Equal(path, Machine(key, name));
    }

    [Fact]
    public void UserWallpaperIsWrittenAndMatchedIgnoringCase()
    {
        var wallpaper = "/tmp/Wall-" + Guid.NewGuid().ToString("N") + ".png";
        PolicyEnforcer.ApplyUserWallpaper(wallpaper);

        using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop")!)
        {
            Assert.Equal(wallpaper, key.GetValue("Wallpaper"));
            // The values are compared as strings, so they must be written as string values, not
            // numbers.
            Assert.Equal("10", key.GetValue("WallpaperStyle"));
            Assert.Equal("0", key.GetValue("TileWallpaper"));
        }
        // Upper-casing the path checks that matching ignores case; the differently named path must
        // not match.
        Assert.True(PolicyEnforcer.CurrentWallpaperMatches(wallpaper.ToUpperInvariant()));
        Assert.False(PolicyEnforcer.CurrentWallpaperMatches("/tmp/other.png"));
    }
}
