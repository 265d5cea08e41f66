// Runs the library's calls in order: export a profile with the given image, load it, extract
// the wallpaper, lock it by policy, set it, check it and remove the policy again.
using WallpaperLock.Common;

if (args.Length != 2)
{
    Console.WriteLine("Usage: WallpaperLock.Example.exe <image> <profile.wlprofile>");
    return 1;
}

var config = new AppConfig { PasswordHash = "example-hash", PasswordSalt = "example-salt" };
var desktop = config.GetDesktopProfile("*");
desktop.Enabled = true;
desktop.Whitelist.Add("Google Chrome.lnk");

WallpaperLockProfile.Export(args[1], args[0], config);
Console.WriteLine($"Export: {args[1]}");
var profile = WallpaperLockProfile.Load(args[1]);
Console.WriteLine($"Load: {profile.WallpaperFileName}, hash {profile.PasswordHash}, clean desktop {profile.CleanDesktopEnabled}, whitelist {string.Join(", ", profile.DesktopWhitelist)}");
var wallpaper = profile.ExtractWallpaperToTemp();
Console.WriteLine($"ExtractWallpaperToTemp: {wallpaper}");
PolicyEnforcer.ApplyMachinePolicy(wallpaper, wallpaper);
Console.WriteLine("ApplyMachinePolicy: done");
PolicyEnforcer.ApplyUserWallpaper(wallpaper);
Console.WriteLine("ApplyUserWallpaper: done");
Console.WriteLine($"CurrentWallpaperMatches: {PolicyEnforcer.CurrentWallpaperMatches(wallpaper)}");
PolicyEnforcer.RemovePolicy();
Console.WriteLine("RemovePolicy: done");
return 0;
