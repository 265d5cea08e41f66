namespace WallpaperLock.Admin;

/// <summary>
/// TextBox that draws PlaceholderText in grey while it is empty and not focused; net48's
/// TextBox has no PlaceholderText.
/// </summary>
public class PlaceholderTextBox : TextBox
{
    private const int WM_PAINT = 0x000F;

    public string PlaceholderText { get; set; } = "";

    public PlaceholderTextBox()
    {
        // The box repaints when focus changes, so the hint goes and comes back with it.
        GotFocus += (_, _) => Invalidate();
        LostFocus += (_, _) => Invalidate();
    }

    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);
        if (m.Msg == WM_PAINT && Text.Length == 0 && !Focused)
        {
            using var graphics = CreateGraphics();
            TextRenderer.DrawText(graphics, PlaceholderText, Font, ClientRectangle, SystemColors.GrayText, BackColor, TextFormatFlags.Left);
        }
    }
}
