/*
 * Holds the shared window colours and two helpers. StyleButton makes a button flat and borderless,
 * with white text and a hover shade. FadeIn raises a form's opacity from 0 in 0.1 steps, starting
 * once the form is shown.
 */
namespace WallpaperLock.Admin;

/// <summary>
/// Wspolne kolory i styl przyciskow okien programu.
/// </summary>
public static class UiTheme
{
    public static readonly Color Background = Color.FromArgb(245, 246, 248);
    public static readonly Color Accent = Color.FromArgb(0, 120, 212);
    public static readonly Color AccentHover = Color.FromArgb(0, 99, 177);
    public static readonly Color Neutral = Color.FromArgb(120, 126, 134);
    public static readonly Color NeutralHover = Color.FromArgb(96, 102, 110);

    public static void StyleButton(Button button, Color normal, Color hover)
    {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 0;
        button.FlatAppearance.MouseOverBackColor = hover;
        button.BackColor = normal;
        button.ForeColor = Color.White;
    }

    /// <summary>
    /// The form starts transparent and fades in once it is shown.
    /// </summary>
    public static void FadeIn(Form form)
    {
        form.Opacity = 0;
        // At 15 ms per tick and 0.1 per step, the fade takes about ten ticks, roughly 150 ms.
        var timer = new System.Windows.Forms.Timer { Interval = 15 };
        timer.Tick += (_, _) =>
        {
            // Math.Min caps the opacity at 1, so the >= 1 check still stops and disposes the timer
            // when the double steps overshoot.
            form.Opacity = Math.Min(1, form.Opacity + 0.1);
            if (form.Opacity >= 1)
                timer.Dispose();
        };
        form.Shown += (_, _) => timer.Start();
    }
}
