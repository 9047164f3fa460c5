/*
 * Builds a WPF window that lists the best scores for one game mode at a time. Tab buttons carry a
 * string Tag naming a game, and each click stores the chosen game, recolors the four tabs and
 * rebuilds the list. Rebuilding clears the panel, asks the DataService for scores with a limit of
 * 10, looks up each player's name and adds one bordered row per score. The stored game selection
 * is the state that both the tab coloring and the rebuild read, so it is set before either runs.
 */
using System.Windows;
using System.Windows.Controls;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    /// <summary>
    /// Simple local leaderboard - top 10 scores per game from the actual user records.
    /// </summary>
    public partial class LeaderboardWindow : Window
    {
        /// <summary>
        /// Supplied by the caller; used both for fetching scores and for resolving each score's
        /// UserId to a name.
        /// </summary>
        private readonly DataService _dataService;
        private readonly User _currentUser;
        /// <summary>
        /// The constructor's first refresh therefore shows FallingWords scores.
        /// </summary>
        private GameType _selectedGame = GameType.FallingWords;

        public LeaderboardWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
            // Must come after InitializeComponent and the field assignments, because the refresh
            // writes to ScoresPanel and reads both fields.
            RefreshLeaderboard();
        }

        private void GameTab_Click(object sender, RoutedEventArgs e)
        {
            // Clicks whose sender is not a Button, or whose Tag is not a string, are ignored; an
            // unrecognized tag string falls back to FallingWords.
            if (sender is Button button && button.Tag is string tag)
            {
                _selectedGame = tag switch
                {
                    "FallingWords" => GameType.FallingWords,
                    "TimeAttack" => GameType.TimeAttack,
                    "WordRace" => GameType.WordRace,
                    "BossBattle" => GameType.BossBattle,
                    _ => GameType.FallingWords
                };
                // The selection is updated first, so the tab colors and the rebuilt list both
                // reflect the new game.
                HighlightActiveTab();
                RefreshLeaderboard();
            }
        }

        private void HighlightActiveTab()
        {
            // Each tab compares itself to the same selection, so exactly one tab gets the active
            // brush.
            FallingWordsTab.Background = _selectedGame == GameType.FallingWords
                ? ActiveTabBrush : InactiveTabBrush;
            TimeAttackTab.Background = _selectedGame == GameType.TimeAttack
                ? ActiveTabBrush : InactiveTabBrush;
            WordRaceTab.Background = _selectedGame == GameType.WordRace
                ? ActiveTabBrush : InactiveTabBrush;
            BossBattleTab.Background = _selectedGame == GameType.BossBattle
                ? ActiveTabBrush : InactiveTabBrush;
        }

        private void RefreshLeaderboard()
        {
            // Without clearing, rows from the previously shown game would stay above the new ones.
            ScoresPanel.Children.Clear();

            var scores = _dataService.GetTopScores(_selectedGame, 10);
            // An empty result shows a placeholder and returns before the row loop.
            if (scores.Count == 0)
            {
                ScoresPanel.Children.Add(new TextBlock
                {
                    Text = "No scores yet - be the first to play!",
                    Foreground = System.Windows.Media.Brushes.Gray,
                    FontSize = 14,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 20)
                });
                return;
            }

            // Rank follows the order returned by GetTopScores: entries 1 to 3 get medal emoji, and
            // the fourth shows "#4".
            int rank = 1;
            foreach (var score in scores)
            {
                var user = _dataService.GetUser(score.UserId);
                // A score whose user lookup returns null is still listed, under "Unknown".
                string playerName = user?.Name ?? "Unknown";
                bool isCurrentUser = score.UserId == _currentUser.Id;

                string rankPrefix = rank switch { 1 => "🥇", 2 => "🥈", 3 => "🥉", _ => $"#{rank}" };

                // The current user's row gets the tab blue at alpha 80 of 255 (about 31% opaque);
                // all other rows are transparent.
                var row = new Border
                {
                    Background = isCurrentUser
                        ? new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(80, 52, 152, 219))
                        : System.Windows.Media.Brushes.Transparent,
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(10, 8, 10, 8),
                    Margin = new Thickness(0, 2, 0, 2)
                };

                var grid = new Grid();
                // Five columns: 50 units for rank, a star column that takes all leftover width for
                // the name, then three 90-unit columns for points, WPM and accuracy.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

                var rankText = new TextBlock
                {
                    Text = rankPrefix,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 16,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(rankText, 0);

                var nameText = new TextBlock
                {
                    Text = playerName + (isCurrentUser ? " (You)" : ""),
                    Foreground = System.Windows.Media.Brushes.White,
                    FontWeight = isCurrentUser ? FontWeights.Bold : FontWeights.Normal,
                    FontSize = 15,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(nameText, 1);

                var scoreText = new TextBlock
                {
                    Text = $"{score.Score} pts",
                    Foreground = System.Windows.Media.Brushes.LightGreen,
                    FontSize = 14,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(scoreText, 2);

                var wpmText = new TextBlock
                {
                    Text = $"{score.Wpm:F0} WPM",
                    Foreground = System.Windows.Media.Brushes.LightBlue,
                    FontSize = 14,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(wpmText, 3);

                var accText = new TextBlock
                {
                    Text = $"{score.Accuracy:F0}%",
                    Foreground = System.Windows.Media.Brushes.Gray,
                    FontSize = 14,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(accText, 4);

                // Placement comes from the Grid.SetColumn calls above, not from the order in which
                // children are added.
                grid.Children.Add(rankText);
                grid.Children.Add(nameText);
                grid.Children.Add(scoreText);
                grid.Children.Add(wpmText);
                grid.Children.Add(accText);

                row.Child = grid;
                ScoresPanel.Children.Add(row);
                // Incremented only after a row is added, so ranks are consecutive starting at 1.
                rank++;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Static, so all windows share these two brushes; the active color matches the RGB used
        /// for the current user's row tint, but fully opaque.
        /// </summary>
        private static readonly System.Windows.Media.SolidColorBrush ActiveTabBrush =
            new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(52, 152, 219));
        private static readonly System.Windows.Media.SolidColorBrush InactiveTabBrush =
            new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(127, 140, 141));
    }
}
