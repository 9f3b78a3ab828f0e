/*
 * Wraps an inner progress bar and exposes its value as ProgressValue. The mouse-up handler runs a
 * demo that steps the bar from 0 to 100, 50 ms per step, in about five seconds.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProgrammerWPF.UserControls;

public partial class ProgressBar : UserControl
{
    public double ProgressValue
    {
        get => progressBar.Value;
        set => progressBar.Value = value;
    }

    public ProgressBar()
    {
        InitializeComponent();
    }

    private async void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        for (var i = 0; i <= 100; i++)
        {
            // Each lambda captures its own copy of the loop value.
            var progress = i;
            await Task.Delay(50);
            Dispatcher.Invoke(() => progressBar.Value = progress);
        }
    }
}
