/*
 * This dialog lists the Start Menu shortcuts found when the form loads, each with its shell icon
 * and a checkbox, and copies the checked ones onto the current user's Desktop. The `_shortcuts`
 * dictionary holds this state, mapping each relative .lnk name to its full source path.
 * `ScanAndPopulate` fills the dictionary and stores the relative name in each item's `Tag`.
 * `OkButton_Click` reads the `Tag` to look the source path back up. The search box only greys out
 * rows that don't match; it never removes them.
 */
using System.Runtime.InteropServices;
using WallpaperLock.Common;

namespace WallpaperLock.Admin;

/// <summary>
/// Pokazuje zainstalowane programy (pochodzace ze skanu Menu Start) - ikona + nazwa + checkbox.
/// Admin zaznacza co ma trafic na Pulpit.
/// </summary>
public class AppPickerForm : Form
{
    /// <summary>
    /// Sequential layout and the fixed string sizes make `Marshal.SizeOf` match the size
    /// `SHGetFileInfo` expects. The `CharSet` here agrees with the import's, so both use the same
    /// string width.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SHFILEINFO
    {
        public nint hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// With `SHGFI_ICON`, the call returns an icon handle in `hIcon`, and the caller must destroy
    /// it. `SHGFI_LARGEICON` is zero, so it only spells out the default large size.
    /// </summary>
    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_LARGEICON = 0x0;

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private static extern nint SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint handle);

    /// <summary>
    /// Each image's index equals its item's position, because icons and items are added in the same
    /// loop.
    /// </summary>
    private readonly ImageList _icons = new() { ImageSize = new Size(32, 32), ColorDepth = ColorDepth.Depth32Bit };
    private readonly Label _title = new()
    {
        Text = "Zainstalowane programy na tym komputerze",
        Left = 20,
        Top = 16,
        AutoSize = true,
        Font = new Font("Segoe UI", 12f, FontStyle.Bold)
    };
    private readonly Label _info = new()
    {
        Text = "Zaznacz programy, ktore maja miec skrot na Pulpicie. Lista pochodzi\r\nze skanu Menu Start - jesli programu tu brakuje, uzyj \"Dodaj plik/folder...\"\r\nw oknie Pulpitu, zeby wskazac go recznie.",
        Left = 20,
        Top = 50,
        Width = 500,
        Height = 44
    };
    private readonly PlaceholderTextBox _search = new() { Left = 20, Top = 98, Width = 500, PlaceholderText = "Szukaj..." };
    private readonly ListView _list = new()
    {
        Left = 20,
        Top = 128,
        Width = 500,
        Height = 320,
        View = View.LargeIcon,
        CheckBoxes = true,
        MultiSelect = false,
        BackColor = Color.White,
        BorderStyle = BorderStyle.FixedSingle
    };
    private readonly Button _okButton = new() { Text = "Dodaj zaznaczone na Pulpit", Left = 20, Top = 460, Width = 260, Height = 32 };
    private readonly Button _cancelButton = new() { Text = "Anuluj", Left = 400, Top = 460, Width = 120, Height = 32 };

    /// <summary>
    /// Nazwy plikow .lnk (wzgledne, np. "Google Chrome.lnk") ktore admin zaznaczyl
    /// i ktore zostaly skopiowane na Pulpit.
    /// </summary>
    public List<string> AddedNames { get; } = new();

    /// <summary>
    /// Maps relative .lnk names to full source paths. It is replaced on every scan and read again
    /// when OK is clicked.
    /// </summary>
    private IReadOnlyDictionary<string, string> _shortcuts = new Dictionary<string, string>();

    public AppPickerForm()
    {
        Text = "DT_PRITANEX_adm_Private - Zainstalowane programy";
        ClientSize = new Size(540, 512);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = UiTheme.Background;
        Font = new Font("Segoe UI", 9f);

        UiTheme.StyleButton(_okButton, UiTheme.Accent, UiTheme.AccentHover);
        UiTheme.StyleButton(_cancelButton, UiTheme.Neutral, UiTheme.NeutralHover);

        _list.LargeImageList = _icons;

        Controls.Add(_title);
        Controls.Add(_info);
        Controls.Add(_search);
        Controls.Add(_list);
        Controls.Add(_okButton);
        Controls.Add(_cancelButton);

        _search.TextChanged += (_, _) => ApplyFilter();
        _okButton.Click += OkButton_Click;
        _cancelButton.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };

        Load += (_, _) => ScanAndPopulate();
        UiTheme.FadeIn(this);
    }

    private void ScanAndPopulate()
    {
        Cursor = Cursors.WaitCursor;
        _shortcuts = AppScanner.ScanStartMenuShortcuts();
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        _list.Items.Clear();
        _icons.Images.Clear();

        // `i` is the image index for the next item. The icon is added first, so index `i` already
        // exists; for example, the third shortcut uses image 2.
        var i = 0;
        foreach (var (lnkFile, fullPath) in _shortcuts)
        {
            _icons.Images.Add(GetIconFor(fullPath));
            // A shortcut is pre-checked when a file with the same name already sits on the
            // Desktop.
            var alreadyOnDesktop = File.Exists(Path.Combine(desktop, lnkFile));
            var item = new ListViewItem(Path.GetFileNameWithoutExtension(lnkFile), i) { Checked = alreadyOnDesktop, Tag = lnkFile };
            _list.Items.Add(item);
            i++;
        }

        Cursor = Cursors.Default;
    }

    private void ApplyFilter()
    {
        // An empty filter matches every name, because `Contains("")` is true, so all rows turn
        // black. Greyed rows stay checkable and are still copied.
        var filter = _search.Text.Trim();
        foreach (ListViewItem item in _list.Items)
        {
            item.ForeColor = item.Text.Contains(filter, StringComparison.OrdinalIgnoreCase) ? Color.Black : Color.LightGray;
        }
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        foreach (ListViewItem item in _list.Items)
        {
            if (!item.Checked)
                continue;
            // Items whose `Tag` is missing or no longer in `_shortcuts` are skipped.
            if (item.Tag is not string lnkFile || !_shortcuts.TryGetValue(lnkFile, out var source))
                continue;

            var dest = Path.Combine(desktop, lnkFile);
            try
            {
                // An existing Desktop file is never overwritten, but its name is still added to
                // `AddedNames`. So `AddedNames` also lists shortcuts that were already there.
                if (!File.Exists(dest))
                    File.Copy(source, dest, overwrite: false);
                // This is reached only when the file already existed or the copy succeeded; a
                // failed copy leaves the name out.
                AddedNames.Add(lnkFile);
            }
            catch
            {
                // ignoruj - pojedynczy plik nie powinien blokowac pozostalych
            }
        }
        // OK is returned even if every copy failed, so callers should check `AddedNames`.
        DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>
    /// Wyciaga duża ikonę pliku przez Shell32.SHGetFileInfo - fallback na domyślną jeśli się nie uda.
    /// </summary>
    private static Image GetIconFor(string path)
    {
        try
        {
            var info = new SHFILEINFO();
            // The return value is ignored; success is judged only by a non-zero `hIcon`.
            SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON);
            if (info.hIcon != IntPtr.Zero)
            {
                // `Icon.FromHandle` does not take ownership of the handle. `ToBitmap` makes a
                // separate bitmap, so the handle can then be destroyed without losing the image.
                using var ic = Icon.FromHandle(info.hIcon);
                var bmp = ic.ToBitmap();
                DestroyIcon(info.hIcon);
                return bmp;
            }
        }
        catch
        {
            // fallback poniżej
        }
        // The generic application icon is used when no handle came back or the call threw.
        return SystemIcons.Application.ToBitmap();
    }
}
