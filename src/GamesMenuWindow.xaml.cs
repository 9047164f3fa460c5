/*
 * Opens each typing game as a modal dialog owned by this menu. Every button passes LaunchGame a
 * lambda that builds and shows its game window. LaunchGame reloads the shared user afterwards, so
 * later launches start from saved XP and progress. A failure while opening or playing a game is
 * shown in a message box instead of propagating.
 */
using System;
using System.Windows;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    public partial class GamesMenuWindow : Window
    {
        private readonly DataService _dataService;
        /// <summary>
        /// Replaced after each game with a fresh copy loaded by Id, and passed on to the next game
        /// window.
        /// </summary>
        private User _currentUser;

        public GamesMenuWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
        }

        private void FallingWordsButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchGame(() =>
            {
                // Setting Owner keeps the game window over the menu and centers it relative to the
                // menu.
                var fallingWordsWindow = new FallingWordsWindow(_currentUser, _dataService)
                {
                    Owner = this
                };
                // ShowDialog blocks until the game window closes, so LaunchGame reloads the user
                // only after play ends.
                fallingWordsWindow.ShowDialog();
            });
        }

        private void TimeAttackButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchGame(() =>
            {
                var timeAttackWindow = new TimeAttackWindow(_currentUser, _dataService)
                {
                    Owner = this
                };
                timeAttackWindow.ShowDialog();
            });
        }

        private void WordRaceButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchGame(() =>
            {
                var wordRaceWindow = new WordRaceWindow(_currentUser, _dataService)
                {
                    Owner = this
                };
                wordRaceWindow.ShowDialog();
            });
        }

        private void BossBattleButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchGame(() =>
            {
                var bossBattleWindow = new BossBattleWindow(_currentUser, _dataService)
                {
                    Owner = this
                };
                bossBattleWindow.ShowDialog();
            });
        }

        /// <summary>
        /// Launches a game window and refreshes the user afterwards so XP/game
        /// unlock changes made in the game are visible in the menu's local copy of
        /// _currentUser. Errors are shown with a real message instead of crashing
        /// the app.
        /// </summary>
        private void LaunchGame(Action openWindow)
        {
            try
            {
                openWindow();
                var refreshedUser = _dataService.GetUser(_currentUser.Id);
                // If the lookup finds no user, the previous copy stays in use.
                if (refreshedUser != null) _currentUser = refreshedUser;
            }
            catch (Exception ex)
            {
                // The stack trace follows the message, so the dialog shows where the failure
                // happened.
                MessageBox.Show("ERROR launching game: " + ex.Message + "\n\n" + ex.StackTrace,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
