/*
 * Starts the admin app by running AppPickerForm as the main form on an STA thread.
 */
namespace WallpaperLock.Admin;

internal static class Program
{
    [STAThread]
    private static void Main() => Application.Run(new AppPickerForm());
}
