/*
 * Tests the Start Menu scan and the picker form against real folders. Each test writes fake .lnk
 * files, which hold plain text, into a uniquely named Programs subfolder. It then checks what the
 * scan finds and how the form ticks, filters and copies shortcuts to the real desktop, and finally
 * removes everything tagged with the test's id.
 */
using WallpaperLock.Admin;
using WallpaperLock.Common;
using Xunit;

namespace WallpaperLock.Tests;

public class AppPickerTests : IDisposable
{
    /// <summary>
    /// Every shortcut name ends with this id, so Dispose deletes only this test's desktop copies
    /// and the names never clash with real shortcuts.
    /// </summary>
    private readonly string _id = Guid.NewGuid().ToString("N");
    private readonly string _programs;
    private readonly string _desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    public AppPickerTests()
    {
        _programs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", "WallpaperLockTests" + _id);
        // Makes sure the desktop folder exists before tests copy into it or Dispose lists it.
        Directory.CreateDirectory(_desktop);
    }

    public void Dispose()
    {
        Directory.Delete(_programs, true);
        foreach (var file in Directory.GetFiles(_desktop, $"*{_id}.lnk"))
            File.Delete(file);
    }

    private string AddShortcut(string name)
    {
        // The Nested subfolder proves the scan searches below the top level.
        var path = Path.Combine(_programs, "Nested", $"{name} {_id}.lnk");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, name);
        return path;
    }

    [Fact]
    public void ScanFindsNestedShortcutByFileName()
    {
        var path = AddShortcut("Scan");
        Assert.Equal(path, AppScanner.ScanStartMenuShortcuts()[Path.GetFileName(path)]);
    }

    /// <summary>
    /// Items are matched by their name plus a space, which the id suffix supplies; Single fails if
    /// the form has more than one list or more than one matching item.
    /// </summary>
    private static ListViewItem Item(Form form, string name) =>
        form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text.StartsWith(name + " "));

    private static void Click(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

    [Fact]
    public void PickerListsSearchesAndCopiesTickedShortcutsToDesktop()
    {
        var alphaLnk = Path.GetFileName(AddShortcut("Alpha"));
        var betaLnk = Path.GetFileName(AddShortcut("Beta"));
        // A shortcut already on the desktop should start ticked and be left untouched by the copy,
        // yet still appear in AddedNames.
        File.WriteAllText(Path.Combine(_desktop, betaLnk), "already there");
        using var form = new AppPickerForm();
        form.Show();
        var alpha = Item(form, "Alpha");
        var beta = Item(form, "Beta");
        Assert.False(alpha.Checked);
        Assert.True(beta.Checked);

        var search = form.Controls.OfType<TextBox>().Single();
        // An upper-case query checks that the search ignores case and greys out items that don't
        // match instead of removing them.
        search.Text = "ALPHA";
        Assert.Equal(Color.Black, alpha.ForeColor);
        Assert.Equal(Color.LightGray, beta.ForeColor);
        search.Text = "";
        Assert.Equal(Color.Black, beta.ForeColor);

        alpha.Checked = true;
        Click(form, "Dodaj zaznaczone na Pulpit");
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal("Alpha", File.ReadAllText(Path.Combine(_desktop, alphaLnk)));
        Assert.Equal("already there", File.ReadAllText(Path.Combine(_desktop, betaLnk)));
        Assert.Contains(alphaLnk, form.AddedNames);
        Assert.Contains(betaLnk, form.AddedNames);
    }

    [Fact]
    public void PickerCancelCopiesNothing()
    {
        var lnk = Path.GetFileName(AddShortcut("Gamma"));
        using var form = new AppPickerForm();
        form.Show();
        Item(form, "Gamma").Checked = true;
        Click(form, "Anuluj");
        Assert.Equal(DialogResult.Cancel, form.DialogResult);
        Assert.False(File.Exists(Path.Combine(_desktop, lnk)));
    }
}
