// Test double of WPF's MessageBox, which doesn't exist off Windows: CertificateService.SaveCertificateLocal
// reports a failed save through it. Only the call that it makes is here.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxImage
    {
        Warning
    }

    public static class MessageBox
    {
        /// <summary>
        /// Does nothing, so a failed save in a test neither opens a window nor waits for input.
        /// </summary>
        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
        }
    }
}
