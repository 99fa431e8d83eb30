/*
 * A fixed-size, always-on-top window centred on the screen shows a downloading message above a
 * progress bar, which Report moves.
 */
using System.Windows;
using System.Windows.Controls;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>Shown while the installer downloads; <see cref="Report"/> moves the bar.</summary>
public class UpdateWindow : Window
{
    private readonly ProgressBar _bar = new() { Minimum = 0, Maximum = 100, Height = 16, Width = 300, Margin = new Thickness(0, 10, 0, 0) };

    public UpdateWindow()
    {
        Title = "Calvotec";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Topmost = true;

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = Strings.Current.UpdatesDownloading });
        panel.Children.Add(_bar);
        Content = panel;
    }

    /// <summary>
    /// The bar keeps values within its 0–100 range. As a WPF control, it must be set from the
    /// window's UI thread.
    /// </summary>
    public void Report(int percent) => _bar.Value = percent;
}
