/*
 * Hosts the main menu for one signed-in user. Each feature window opens modally with this window
 * as owner, and errors are shown in message boxes instead of escaping. After the lesson,
 * certificate and games dialogs return, the user is re-read by id so the level and XP line
 * reflects stored changes; when the lookup returns null, the in-memory user is kept. LoginWindow
 * waits on ShowDialog for this window and then checks LoggedOut to decide whether to show itself
 * again or close. An update button compares a remote version.txt with a built-in version and
 * offers to open the download.
 */
namespace BribeRo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using BribeRo.Services;
    using BribeRo.Models;

    public partial class MainMenuWindow : Window
    {
        /// <summary>
        /// Replaced after the lesson and certificate dialogs. Whatever instance is current at the
        /// time is the one passed to the settings, games and leaderboard windows.
        /// </summary>
        private DataService _dataService;
        private User _currentUser;
        /// <summary>
        /// LoginWindow reads this after ShowDialog returns. Only a confirmed logout sets it, so
        /// closing the window any other way leaves it false.
        /// </summary>
        public bool LoggedOut { get; private set; } = false;
        public MainMenuWindow(User user)
        {
            try
            {
                InitializeComponent();
                _dataService = new DataService();
                _currentUser = user;

                WelcomeText.Text = $"Welcome, {_currentUser.Name}!";
                LevelText.Text = $"Level {_currentUser.CurrentLevel} | XP: {_currentUser.XP}";
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR loading main menu: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }
        }

        // ── START LESSON → Lesson Dashboard ──────────────────
        private void LessonButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dashboard gets the current in-memory user. ShowDialog blocks until the
                // dashboard closes, so the reload below runs after it has finished.
                var dashboard = new LessonDashboardWindow(_currentUser);
                dashboard.Owner = this;
                dashboard.ShowDialog();

                // Refresh user data after returning
                _dataService = new DataService();
                // Reloads the user by Id through a new DataService. The ?? _currentUser keeps the
                // old object when GetUser returns null, for example for a guest whose id was never
                // stored.
                _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                LevelText.Text = $"Level {_currentUser.CurrentLevel} | XP: {_currentUser.XP}";
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR opening lesson: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FingerGuideButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finger guide gets no user, and the level line is not refreshed after it
                // closes.
                var fingerGuide = new FingerGuideWindow();
                fingerGuide.Owner = this;
                fingerGuide.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("ERROR showing finger guide: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CertificationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var certWindow = new CertificateWindow(_currentUser);
                certWindow.Owner = this;
                certWindow.ShowDialog();

                // Same reload as after a lesson, so the level line shows whatever is now stored
                // for this id.
                _dataService = new DataService();
                _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                LevelText.Text = $"Level {_currentUser.CurrentLevel} | XP: {_currentUser.XP}";
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR opening certificate: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the current DataService; the window's SettingsChanged flag and its
                // DialogResult are not read here.
                var settings = new SettingsWindow(_dataService);
                settings.Owner = this;
                settings.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR opening settings: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled during the check so this async handler cannot start twice. The finally
                // block restores the button on every path, including exceptions.
                UpdateButton.IsEnabled = false;
                UpdateButton.Content = "⏳ Checking...";

                // Built-in version that the remote one is compared against; it must parse with
                // System.Version.
                string currentVersion = "1.1.0";
                // The version file and the download link both use the settings' UpdateBaseUrl,
                // which GetSettings reads each time it is needed.
                string updateUrl = $"{_dataService.GetSettings().UpdateBaseUrl}/version.txt";

                using (var client = new System.Net.Http.HttpClient())
                {
                    // With a ten-second timeout, a stalled server ends in an exception, which the
                    // catch below reports.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    var response = await client.GetAsync(updateUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        string latestVersion = await response.Content.ReadAsStringAsync();
                        // Trimming lets a trailing newline in version.txt still parse.
                        latestVersion = latestVersion.Trim();

                        // Only a parsable and strictly greater version prompts. For example,
                        // "1.2.0" is greater than 1.1.0 and prompts, while "1.1.0" or text that
                        // does not parse shows the up-to-date message.
                        if (Version.TryParse(latestVersion, out Version latest) && latest > new Version(currentVersion))
                        {
                            var result = System.Windows.MessageBox.Show(
                                $"A new version ({latestVersion}) is available!\n\n" +
                                $"Current version: {currentVersion}\n\n" +
                                $"Would you like to download the update?",
                                "Update Available",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Information);

                            if (result == MessageBoxResult.Yes)
                            {
                                // UseShellExecute hands the URL to the system's default handler
                                // instead of trying to run it as a local program.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($"{_dataService.GetSettings().UpdateBaseUrl}/BribeRo.exe") { UseShellExecute = true });
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(
                                $"You have the latest version ({currentVersion}).\n\n" +
                                $"No updates available at this time.",
                                "No Updates Found",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        // Any non-success HTTP status lands here; connection failures throw
                        // instead and reach the catch.
                        System.Windows.MessageBox.Show(
                            "Unable to check for updates. Please check your internet connection.",
                            "Update Check Failed",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "Error checking for updates: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                UpdateButton.IsEnabled = true;
                UpdateButton.Content = "🔄 Check Updates";
            }
        }

        private void GamesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var gamesWindow = new GamesMenuWindow(_currentUser, _dataService);
                gamesWindow.Owner = this;
                gamesWindow.ShowDialog();

                // Unlike after a lesson, no new DataService is created here; the instance shared
                // with the games window is queried directly.
                _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                LevelText.Text = $"Level {_currentUser.CurrentLevel} | XP: {_currentUser.XP}";
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR opening games: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LeaderboardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The level line is not refreshed after the leaderboard closes.
                var leaderboardWindow = new LeaderboardWindow(_currentUser, _dataService);
                leaderboardWindow.Owner = this;
                leaderboardWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR opening leaderboard: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── LOGOUT ────────────────────────────────────────────
        // Returns to login screen

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            var result = System.Windows.MessageBox.Show(
                "Are you sure you want to logout?",
                "Logout", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Set before Close so LoginWindow sees it once its ShowDialog call returns.
                LoggedOut = true;
                this.Close();
            }
        }
    }
}
