using System.Windows;

namespace QuareTia;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The start-up step shown under the launcher's name.
    /// </summary>
    public string StatusText
    {
        get => StatusTextBlock.Text;
        set => StatusTextBlock.Text = value;
    }
}
