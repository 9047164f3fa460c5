/*
 * Shows a finger placement guide; its close button ends the dialog with a true result.
 */
using System.Windows;

namespace BribeRo
{
    public partial class FingerGuideWindow : Window
    {
        public FingerGuideWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
