/*
 * Packs a wallpaper image, the password hash and salt, and the clean-desktop settings into one
 * indented JSON file, and unpacks them again. Export reads the image bytes as Base64 and takes the
 * desktop settings from the profile the config returns for "*". Load parses the file back, and
 * ExtractWallpaperToTemp writes the image bytes into a fixed folder under the temp directory and
 * returns that file's path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace WallpaperLock.Common
{
    public class WallpaperLockProfile
    {
        public const string FileExtension = ".wlprofile";

        public string WallpaperFileName { get; set; } = "wallpaper.jpg";
        public string WallpaperBase64 { get; set; } = "";
        public string PasswordHash { get; set; } = "";
        public string PasswordSalt { get; set; } = "";
        public bool CleanDesktopEnabled { get; set; }
        public List<string> DesktopWhitelist { get; set; } = new();

        public static void Export(string destinationPath, string wallpaperImagePath, AppConfig config)
        {
            var desktop = config.GetDesktopProfile("*");
            var profile = new WallpaperLockProfile
            {
                WallpaperFileName = Path.GetFileName(wallpaperImagePath),
                WallpaperBase64 = Convert.ToBase64String(File.ReadAllBytes(wallpaperImagePath)),
                PasswordHash = config.PasswordHash,
                PasswordSalt = config.PasswordSalt,
                CleanDesktopEnabled = desktop.Enabled,
                DesktopWhitelist = desktop.Whitelist
            };
            var json = JsonSerializer.Serialize(profile, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(destinationPath, json);
        }

        public static WallpaperLockProfile Load(string profilePath)
        {
            var json = File.ReadAllText(profilePath);
            // Deserialize yields null when the file holds the JSON literal null, and that case
            // becomes an InvalidDataException; malformed JSON instead throws JsonException from
            // the serializer.
            return JsonSerializer.Deserialize<WallpaperLockProfile>(json) ?? throw new InvalidDataException("Nieprawidlowy plik profilu.");
        }

        public string ExtractWallpaperToTemp()
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "WallpaperLockProfile");
            Directory.CreateDirectory(tempDir);
            // GetFileName drops any directory part stored in the profile, and the check below
            // rejects what remains if it is empty or resolves outside tempDir; for example, a name
            // of ".." resolves to the temp folder's parent and throws.
            var fileName = Path.GetFileName(WallpaperFileName);
            var filePath = Path.GetFullPath(Path.Combine(tempDir, fileName ?? ""));
            if (string.IsNullOrEmpty(fileName) ||
                !string.Equals(Path.GetDirectoryName(filePath), Path.GetFullPath(tempDir), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Nieprawidlowy plik profilu.");
            }
            // An existing file with the same name is overwritten; invalid Base64 throws
            // FormatException, and an empty string gives a zero-byte file.
            File.WriteAllBytes(filePath, Convert.FromBase64String(WallpaperBase64));
            return filePath;
        }
    }
}
