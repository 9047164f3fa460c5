/*
 * Shows a typing learner's dashboard (name, level, XP, stats and progress) and a clickable map of
 * all levels, and launches LessonWindow for individual drills. All data comes from DataService
 * through _currentUser. After every lesson, a new DataService is created and the user is fetched
 * again by Id before LoadUserData repaints the window. ContinueLesson_Click picks the first
 * uncompleted drill from the unlocked levels and offers to raise the level when none remain. It
 * calls itself to chain further lessons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    public partial class LessonDashboardWindow : Window
    {
        /// <summary>
        /// Replaced by a fresh instance after each lesson and at the start of ContinueLesson_Click,
        /// so every later call in this class reads through the newest instance.
        /// </summary>
        private DataService _dataService;
        /// <summary>
        /// Reassigned with the user fetched again by Id after each lesson; it keeps the previous
        /// object when GetUser returns null.
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// Uncompleted drills from level 1 up to CurrentLevel, ordered by level and then by the
        /// service's order; ContinueLesson_Click treats index 0 as the next drill.
        /// </summary>
        private List<Drill> _availableDrills;

        public LessonDashboardWindow(User user)
        {
            // Any failure during setup, including loading the XAML, shows the message and stack
            // trace and then closes the window.
            try
            {
                InitializeComponent();
                _dataService = new DataService();
                _currentUser = user;
                // GetAvailableDrills reads both _currentUser and _dataService, so both must be
                // assigned before this call.
                _availableDrills = GetAvailableDrills();
                LoadUserData();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"ERROR in LessonDashboardWindow: {ex.Message}\n\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// The loop counter is passed straight to GetDrillsForLevel as the level key. For example,
        /// with CurrentLevel 3 and every level-1 drill completed, the result is the remaining
        /// drills of levels 2 and 3. A CurrentLevel below 1 yields an empty list.
        /// </summary>
        private List<Drill> GetAvailableDrills()
        {
            var available = new List<Drill>();

            for (int level = 1; level <= _currentUser.CurrentLevel; level++)
            {
                var drills = _dataService.GetDrillsForLevel(level);
                foreach (var drill in drills)
                {
                    if (!_currentUser.CompletedDrillIds.Contains(drill.Id))
                    {
                        available.Add(drill);
                    }
                }
            }
            return available;
        }

        /// <summary>
        /// Repaints every label from _currentUser; it runs once at startup and again after each
        /// lesson or level change.
        /// </summary>
        private void LoadUserData()
        {
            UserNameText.Text = _currentUser.Name;
            LevelText.Text = $"Level {_currentUser.CurrentLevel}";
            XPText.Text = _currentUser.XP.ToString();
            // Coins always display as zero here, whatever the user holds.
            CoinsText.Text = "0";

            // A user without Stats shows zeros instead of throwing on the property access.
            if (_currentUser.Stats != null)
            {
                // "F1" rounds to one decimal place, so 42.37 shows as 42.4.
                WPMText.Text = _currentUser.Stats.OverallWpm.ToString("F1");
                AccuracyText.Text = _currentUser.Stats.OverallAccuracy.ToString("F1") + "%";
                LessonsText.Text = _currentUser.Stats.TotalLessons.ToString();
                BestWPMText.Text = _currentUser.Stats.BestWpm.ToString("F1");
            }
            else
            {
                WPMText.Text = "0";
                AccuracyText.Text = "0%";
                LessonsText.Text = "0";
                BestWPMText.Text = "0";
            }

            double progress = _dataService.GetLevelProgress(_currentUser, _currentUser.CurrentLevel);
            // The int cast truncates rather than rounds, so 67.9 appears as 67 on both the bar and
            // the text.
            ProgressBar.Value = (int)progress;
            ProgressText.Text = $"Level {_currentUser.CurrentLevel}: {(int)progress}% complete";
            CurrentLevelText.Text = $"Level {_currentUser.CurrentLevel}: {GetLevelName(_currentUser.CurrentLevel)}";

            LoadLevelMap();

            // Counts completed drills from every level and compares them with the total drill
            // count across all levels.
            int totalCompleted = _currentUser.CompletedDrillIds.Count;
            int totalDrills = _dataService.GetAllDrills().Count;
            FooterText.Text = $"Welcome back, {_currentUser.Name}! You've completed {totalCompleted} of {totalDrills} drills. 🔥";
        }

        /// <summary>
        /// Clears the panel first, because LoadUserData calls this on every refresh and rows would
        /// otherwise pile up. It then adds one row per level in Order.
        /// </summary>
        private void LoadLevelMap()
        {
            LevelMapPanel.Children.Clear();

            foreach (var level in _dataService.GetAllLevels().OrderBy(l => l.Order))
            {
                var levelBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(52, 73, 94)),
                    Margin = new Thickness(0, 3, 0, 3),
                    Padding = new Thickness(10, 8, 10, 8),
                    Cursor = System.Windows.Input.Cursors.Hand
                };

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // A level is unlocked when its Order is at most CurrentLevel. Completion is
                // checked separately and takes precedence: complete gives ✅ in green, unlocked
                // gives 📖 in yellow, and anything else gives 🔒 in grey.
                bool isUnlocked = level.Order <= _currentUser.CurrentLevel;
                bool isComplete = _dataService.IsLevelComplete(_currentUser, level.Id);
                string statusIcon = isComplete ? "✅" : (isUnlocked ? "📖" : "🔒");
                string statusColor = isComplete ? "#2ECC71" : (isUnlocked ? "#F1C40F" : "#666");

                var nameText = new TextBlock
                {
                    Text = $"{statusIcon} Level {level.Order}: {level.Name}",
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(statusColor)),
                    FontSize = 14,
                    FontWeight = isComplete ? FontWeights.Bold : FontWeights.Normal,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(nameText, 0);
                grid.Children.Add(nameText);

                var infoText = new TextBlock
                {
                    Text = $"WPM {level.RequiredWpm} | Acc {level.RequiredAccuracy}%",
                    Foreground = Brushes.Gray,
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(infoText, 2);
                grid.Children.Add(infoText);

                // Locked rows get no progress bar, so their middle star-sized column stays empty.
                if (isUnlocked)
                {
                    double progress = _dataService.GetLevelProgress(_currentUser, level.Id);
                    var progressBar = new ProgressBar
                    {
                        Width = 80,
                        Height = 6,
                        Minimum = 0,
                        Maximum = 100,
                        Value = progress,
                        Margin = new Thickness(10, 0, 10, 0),
                        Foreground = isComplete ? Brushes.LightGreen : Brushes.Gold,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(progressBar, 1);
                    grid.Children.Add(progressBar);
                }

                levelBorder.Child = grid;

                if (isUnlocked)
                {
                    // Each foreach iteration has its own level variable, so every row's handler
                    // opens its own level's drills. Locked rows get no handler, so clicking them
                    // does nothing.
                    levelBorder.MouseLeftButtonUp += (s, e) => ShowDrillsForLevel(level.Id);
                }

                LevelMapPanel.Children.Add(levelBorder);
            }
        }

        /// <summary>
        /// Builds a modal dialog that lists the level's drills. A list row's index equals its
        /// drill's index in drills, because the items are built in the same order.
        /// </summary>
        private void ShowDrillsForLevel(int levelId)
        {
            var drills = _dataService.GetDrillsForLevel(levelId);

            if (drills == null || drills.Count == 0)
            {
                MessageBox.Show("No drills available for this level.", "Empty Level", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new Window
            {
                Title = $"Level {levelId} Drills",
                Width = 500,
                Height = 400,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Background = new SolidColorBrush(Color.FromRgb(44, 62, 80))
            };

            var panel = new StackPanel { Margin = new Thickness(15) };
            var title = new TextBlock
            {
                Text = $"📚 Level {levelId} - {GetLevelName(levelId)}",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(title);

            var listBox = new ListBox
            {
                FontSize = 14,
                Background = new SolidColorBrush(Color.FromRgb(52, 73, 94)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Height = 250
            };

            var items = new List<string>();
            foreach (var drill in drills)
            {
                string status = _currentUser.CompletedDrillIds.Contains(drill.Id) ? "✅ " : "📝 ";
                // Long texts keep the first 30 characters plus "...": a 45-character drill shows
                // 30 characters and the ellipsis, while a text of 30 characters or fewer appears
                // whole.
                string preview = drill.TextContent.Length > 30 ? drill.TextContent.Substring(0, 30) + "..." : drill.TextContent;
                items.Add($"{status}{preview}");
            }
            listBox.ItemsSource = items;
            panel.Children.Add(listBox);

            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 15, 0, 0)
            };

            var startButton = new Button
            {
                Content = "Start Selected",
                Width = 120,
                Height = 35,
                Margin = new Thickness(5),
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Colors.Green),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var closeButton = new Button
            {
                Content = "Close",
                Width = 120,
                Height = 35,
                Margin = new Thickness(5),
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Colors.Red),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            startButton.Click += (s, e) =>
            {
                // SelectedIndex is -1 when no row is selected, which leads to the warning in the
                // else branch.
                if (listBox.SelectedIndex >= 0)
                {
                    // This works only because items were built from drills in the same order with
                    // nothing filtered out.
                    var selectedDrill = drills[listBox.SelectedIndex];

                    // Completed drills can't be started again from this dialog, and the dialog
                    // stays open.
                    if (_currentUser.CompletedDrillIds.Contains(selectedDrill.Id))
                    {
                        MessageBox.Show("This drill is already completed!", "Already Done", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // The drill dialog is closed before the lesson opens, so only the lesson
                    // window is modal while it runs.
                    dialog.Close();

                    try
                    {
                        var lessonWindow = new LessonWindow(_currentUser, selectedDrill);
                        lessonWindow.ShowDialog();

                        // After the lesson returns, the data is reloaded and the dashboard
                        // repainted. _availableDrills is not recomputed here, only in
                        // ContinueLesson_Click.
                        _dataService = new DataService();
                        _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                        LoadUserData();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error during lesson: {ex.Message}\n\nAt: {ex.TargetSite}\n\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Please select a drill first.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            };

            closeButton.Click += (s, e) => dialog.Close();

            buttonPanel.Children.Add(startButton);
            buttonPanel.Children.Add(closeButton);
            panel.Children.Add(buttonPanel);

            dialog.Content = panel;
            // The Owner must be set for WindowStartupLocation.CenterOwner to centre the dialog
            // over the dashboard.
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Returns "Unknown" when GetLevel returns null.
        /// </summary>
        private string GetLevelName(int levelId)
        {
            var level = _dataService.GetLevel(levelId);
            return level?.Name ?? "Unknown";
        }

        /// <summary>
        /// Runs the main lesson loop: reload, pick the next drill, run it, reload again, and
        /// possibly chain. Each chained lesson or level-up is a nested call, so the stack grows
        /// until the user stops. Any exception shows a message and leaves the dashboard open.
        /// </summary>
        private void ContinueLesson_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloads before building the drill list, so drills completed since the last
                // refresh are excluded.
                _dataService = new DataService();
                _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                _availableDrills = GetAvailableDrills();

                if (_availableDrills == null || _availableDrills.Count == 0)
                {
                    // 13 is treated as the final level; at or above it, an empty list ends with
                    // the final congratulation and no offer to advance.
                    if (_currentUser.CurrentLevel >= 13)
                    {
                        MessageBox.Show("🎉 Congratulations! You've completed all 13 levels!\n\nYou are now a certified typing master! 🏆",
                            "All Complete!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    var result = MessageBox.Show(
                        $"🏆 You've completed Level {_currentUser.CurrentLevel}!\n\n" +
                        $"Would you like to advance to Level {_currentUser.CurrentLevel + 1}?",
                        "Level Complete!",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    // Yes raises the level, stores it through UpdateUser and then SaveData,
                    // repaints, and calls this handler again to start the new level's first drill.
                    // No simply returns.
                    if (result == MessageBoxResult.Yes)
                    {
                        _currentUser.CurrentLevel++;
                        _dataService.UpdateUser(_currentUser);
                        _dataService.SaveData();
                        LoadUserData();
                        ContinueLesson_Click(sender, e);
                    }
                    return;
                }

                // The first entry is the lowest-level uncompleted drill, because
                // GetAvailableDrills walks the levels upwards.
                var nextDrill = _availableDrills[0];
                var lessonWindow = new LessonWindow(_currentUser, nextDrill);
                lessonWindow.ShowDialog();

                _dataService = new DataService();
                _currentUser = _dataService.GetUser(_currentUser.Id) ?? _currentUser;
                LoadUserData();

                // When the lesson window asks to auto-advance, the list is rebuilt from the
                // reloaded user. Remaining drills start the next lesson at once. An empty list
                // below level 13 offers a level-up, and at level 13 or above the loop just stops.
                if (lessonWindow.ShouldAutoAdvance)
                {
                    _availableDrills = GetAvailableDrills();
                    if (_availableDrills.Count > 0)
                    {
                        ContinueLesson_Click(sender, e);
                    }
                    else if (_currentUser.CurrentLevel < 13)
                    {
                        var result = MessageBox.Show(
                            $"🏆 You've completed Level {_currentUser.CurrentLevel}!\n\n" +
                            $"Would you like to advance to Level {_currentUser.CurrentLevel + 1}?",
                            "Level Complete!",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);

                        if (result == MessageBoxResult.Yes)
                        {
                            _currentUser.CurrentLevel++;
                            _dataService.UpdateUser(_currentUser);
                            _dataService.SaveData();
                            LoadUserData();
                            ContinueLesson_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error during lesson: {ex.Message}\n\nAt: {ex.TargetSite}\n\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closes only this window; whatever opened it decides what follows.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
