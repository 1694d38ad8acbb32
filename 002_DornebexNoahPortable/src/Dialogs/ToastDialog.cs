/*
 * Shows a small borderless, topmost "Saved" window centred on the screen, without activating it or
 * giving it a taskbar entry, and closes it after two seconds with a timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// A short note that shows for two seconds and goes by itself, taking no focus.
    /// </summary>
    public static class ToastDialog
    {
        public static void ShowSaved()
        {
            var toast = new Window
            {
                Content = new Border
                {
                    Padding = new Thickness(20, 10, 20, 10),
                    Child = new TextBlock { Text = "Saved", FontSize = 18 },
                },
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
            };
            // Resource references follow the theme's brushes, so the toast takes the current
            // theme's colours.
            toast.SetResourceReference(Control.BackgroundProperty, "ThemeBackgroundBrush");
            toast.SetResourceReference(Control.ForegroundProperty, "ThemeForegroundBrush");
            toast.Show();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            // The DispatcherTimer ticks on the thread that created it, the one that owns the
            // window; stopping it first makes the close happen once.
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            timer.Start();
        }
    }
}
