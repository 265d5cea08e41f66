/*
 * Round-trips a profile through Export, Load and ExtractWallpaperToTemp using a fresh temp folder.
 * It also checks that bad input is rejected and that an extracted file name cannot climb out of
 * the fixed extraction folder. Extracted files land outside the per-test folder, so each test
 * deletes its own.
 */
using WallpaperLock.Common;
using Xunit;

namespace WallpaperLock.Tests;

public class WallpaperLockProfileTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "WallpaperLockTests" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Extraction writes into this fixed folder under the temp path, not into the per-test folder.
    /// </summary>
    private readonly string _extractDir = Path.Combine(Path.GetTempPath(), "WallpaperLockProfile");

    public WallpaperLockProfileTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ExportLoadAndExtractRoundTrip()
    {
        var image = Path.Combine(_dir, "wall " + Guid.NewGuid().ToString("N") + ".png");
        // The bytes include 0 and 255 so the round trip shows that binary content survives
        // unchanged.
        var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 255, 7 };
        File.WriteAllBytes(image, bytes);
        var config = new AppConfig { PasswordHash = "hash", PasswordSalt = "salt" };
        config.GetDesktopProfile("*").Enabled = true;
        config.GetDesktopProfile("*").Whitelist.Add("Notepad.lnk");
        // A profile not named "*" checks that only the all-users whitelist ends up in the exported
        // profile.
        config.GetDesktopProfile("other").Whitelist.Add("Other.lnk");
        var profilePath = Path.Combine(_dir, "p" + WallpaperLockProfile.FileExtension);

        WallpaperLockProfile.Export(profilePath, image, config);
        var profile = WallpaperLockProfile.Load(profilePath);

        Assert.Equal(Path.GetFileName(image), profile.WallpaperFileName);
        Assert.Equal("hash", profile.PasswordHash);
        Assert.Equal("salt", profile.PasswordSalt);
        Assert.True(profile.CleanDesktopEnabled);
        Assert.Equal(new[] { "Notepad.lnk" }, profile.DesktopWhitelist);
        var extracted = profile.ExtractWallpaperToTemp();
        Assert.Equal(Path.Combine(_extractDir, Path.GetFileName(image)), extracted);
        Assert.Equal(bytes, File.ReadAllBytes(extracted));
        File.Delete(extracted);
    }

    [Fact]
    public void BadProfilesAreRejectedAndNamesStayInTheTempFolder()
    {
        var nullProfile = Path.Combine(_dir, "null.wlprofile");
        // A file holding just null must raise InvalidDataException on load, and so must extracting
        // with an empty file name.
        File.WriteAllText(nullProfile, "null");
        Assert.Throws<InvalidDataException>(() => WallpaperLockProfile.Load(nullProfile));
        Assert.Throws<InvalidDataException>(() => new WallpaperLockProfile { WallpaperFileName = "" }.ExtractWallpaperToTemp());

        var name = Guid.NewGuid().ToString("N") + ".png";
        // The ../../etc/ prefix is dropped and only the last name is kept, so the file lands
        // directly in the extraction folder.
        var extracted = new WallpaperLockProfile { WallpaperFileName = "../../etc/" + name, WallpaperBase64 = "AQID" }.ExtractWallpaperToTemp();
        Assert.Equal(Path.Combine(_extractDir, name), extracted);
        File.Delete(extracted);
    }
}
