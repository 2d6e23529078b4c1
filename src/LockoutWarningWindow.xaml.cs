/*
 * Warning dialog whose Continue button is enabled only while the confirmation box is checked.
 * Continue closes with DialogResult true.
 */
using System.Windows;

namespace QuareTia;

public partial class LockoutWarningWindow
{
    public LockoutWarningWindow()
    {
        InitializeComponent();
    }

    private void ConfirmCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        ContinueButton.IsEnabled = ConfirmCheckBox.IsChecked == true;
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
