/*
 * Test window whose button serializes a new User with a fixed sample name to indented JSON through
 * Newtonsoft.Json and shows the text.
 */
using System.Windows;
using BribeRo.Services;

namespace BribeRo
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var user = new Models.User { Name = "John Doe" };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(user, Newtonsoft.Json.Formatting.Indented);
            MessageBox.Show(json, "User Data as JSON");
        }
    }
}
