/*
 * Runs the sign-in screen. On construction it reads the last user's id from lastuser.txt under the
 * roaming application-data folder and looks that user up through DataService. If the user is
 * found, it shows a clickable summary and pre-fills the name box. Clicking the summary, pressing
 * START or choosing Guest all lead to OpenMainMenu, which hides this window and shows the main
 * menu modally. When the menu reports a logout, a new DataService is created and the display is
 * rebuilt before the window reappears; otherwise the login window closes. Each named sign-in
 * rewrites lastuser.txt first, so the next launch offers that user.
 */
namespace BribeRo
{
    // ══════════════════════════════════════════════════════════
    // ► Reads lastuser.txt on startup, shows the last user
    // ► Single-click last user box → goes straight in
    // ► Name box + START → find existing or create new user
    // ══════════════════════════════════════════════════════════
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using BribeRo.Services;
    using BribeRo.Models;

    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Not readonly because OpenMainMenu swaps in a new instance after a logout, before
        /// RefreshLastUserDisplay runs again.
        /// </summary>
        private DataService _dataService;
        /// <summary>
        /// Holds the user shown in the last-user box; clicking the box does something only while
        /// this is non-null.
        /// </summary>
        private User _lastUser = null;
        private string _lastUserId = null;

        public LoginWindow()
        {
            InitializeComponent();
            _dataService = new DataService();
            RefreshLastUserDisplay();
        }

        // ── READ LAST USER & DISPLAY ───────────────────────────
        private void RefreshLastUserDisplay()
        {
            // GetLastUserId returns an empty string rather than null when the file is missing or
            // unreadable, so the IsNullOrEmpty check below covers both cases.
            _lastUserId = GetLastUserId();

            if (!string.IsNullOrEmpty(_lastUserId))
            {
                _lastUser = _dataService.GetUser(_lastUserId);
                if (_lastUser != null)
                {
                    LastUserNameText.Text = _lastUser.Name;
                    LastUserLevelText.Text = $"Level {_lastUser.CurrentLevel} | XP: {_lastUser.XP}";
                    LastUserBorder.Visibility = Visibility.Visible;

                    // Pre-filling the name also lets START sign the same user in by name;
                    // StartButton is enabled directly here as well as through the TextChanged
                    // handler.
                    NameTextBox.Text = _lastUser.Name;
                    StartButton.IsEnabled = true;
                }
                else
                {
                    LastUserBorder.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LastUserBorder.Visibility = Visibility.Collapsed;
            }

            // Focus goes to the name box only when there is no usable last user: either no stored
            // id, or an id that GetUser could not resolve.
            if (string.IsNullOrEmpty(_lastUserId) || _lastUser == null)
            {
                NameTextBox.Focus();
            }
        }

        /// <summary>
        /// Returns the file's whole text as the id, unmodified. Any I/O exception is swallowed and
        /// treated like a missing file, giving an empty string.
        /// </summary>
        private string GetLastUserId()
        {
            try
            {
                string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appFolder = Path.Combine(appDataFolder, "BribeRo");
                string filePath = Path.Combine(appFolder, "lastuser.txt");
                if (File.Exists(filePath))
                    return File.ReadAllText(filePath);
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Creates the BribeRo folder on first use. Failures are swallowed, so a write problem does
        /// not stop the sign-in that follows.
        /// </summary>
        private void SaveLastUserId(string userId)
        {
            try
            {
                string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appFolder = Path.Combine(appDataFolder, "BribeRo");
                if (!Directory.Exists(appFolder))
                    Directory.CreateDirectory(appFolder);
                File.WriteAllText(Path.Combine(appFolder, "lastuser.txt"), userId);
            }
            catch { }
        }

        // ── SINGLE CLICK LAST USER BOX → GO ──────────────────
        private void LastUserBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_lastUser != null)
            {
                SaveLastUserId(_lastUser.Id);
                OpenMainMenu(_lastUser);
            }
        }

        // ── NAME BOX TEXT CHANGED ─────────────────────────────
        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Whitespace-only input keeps START disabled, which matches the trimmed check in
            // StartButton_Click.
            StartButton.IsEnabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
        }

        // ── START BUTTON ──────────────────────────────────────
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            string name = NameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
                return;

            // The lookup gets the trimmed name, so "  Ann " is searched for as "Ann".
            User user = _dataService.GetUserByName(name);
            if (user != null)
            {
                // Existing user → go straight in, overwrite lastuser.txt
            }
            else
            {
                // Only Name is set here, yet user.Id is read right after AddUser, so the id must
                // come from User's own initialisation or from AddUser.
                user = new User { Name = name };
                _dataService.AddUser(user);
            }

            SaveLastUserId(user.Id);
            OpenMainMenu(user);
        }

        // ── OPEN MAIN MENU ────────────────────────────────────
        private void OpenMainMenu(User user)
        {
            try
            {
                // The window is hidden rather than closed so it can reappear after a logout;
                // ShowDialog then blocks until the menu closes.
                this.Hide();

                MainMenuWindow mainMenu = new MainMenuWindow(user);
                mainMenu.ShowDialog();

                // LoggedOut is true only after a confirmed logout in the menu; any other way of
                // closing the menu also closes this window.
                if (mainMenu.LoggedOut)
                {
                    _dataService = new DataService();
                    RefreshLastUserDisplay();
                    this.Show();
                    return;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                // Shows the login window again if creating or running the menu threw, since it was
                // hidden before the attempt.
                this.Show();
                MessageBox.Show("Error opening main menu: " + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ── GUEST ─────────────────────────────────────────────
        private void GuestButton_Click(object sender, RoutedEventArgs e)
        {
            // The guest gets a new random id and is never passed to AddUser or written to
            // lastuser.txt.
            User guestUser = new User { Name = "Guest", Id = Guid.NewGuid().ToString() };
            System.Windows.MessageBox.Show(
                "Continue as Guest. Progress won't be saved.",
                "Guest Mode", MessageBoxButton.OK, MessageBoxImage.Information);
            OpenMainMenu(guestUser);
        }
    }
}
