/*
 * A race against a timed opponent over 20 random plain words. Both sides' progress is measured in
 * characters, and each word counts as its length plus one for the ending space. A 150 ms bot timer
 * moves the rival forward at the WPM set for the level, while a one-second clock timer updates the
 * elapsed-time display. A correct submission moves the player forward and shows the next word. A
 * wrong one clears the box, and the player must retype the same word. Whichever side first reaches
 * the total calls FinishRace. FinishRace runs only once per race: it stops both timers, works out
 * the stats, saves the user and a GameScore, may unlock the next level, and shows the results
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    /// <summary>
    /// WORD RACE — type each word in order to race a computer-controlled opponent.
    /// The game moves a horizontal track forward per correctly completed word; the
    /// computer's position is driven by a timer tuned to the selected level.
    /// </summary>
    public partial class WordRaceWindow : Window
    {
        private readonly DataService _dataService;
        private readonly AppSettings _settings;
        private readonly SoundService _soundService = new SoundService();
        /// <summary>
        /// Ticks every 150 ms. BotTimer_Tick hard-codes 0.15 seconds per tick, so changing this
        /// interval means changing that factor too.
        /// </summary>
        private readonly DispatcherTimer _botTimer = new DispatcherTimer();
        private readonly DispatcherTimer _clockTimer = new DispatcherTimer();
        private User _currentUser;
        private const int WordCount = 20;
        /// <summary>
        /// The race's word list, rebuilt each time StartLevel runs. _wordIndex points at the word
        /// the player must type next.
        /// </summary>
        private List<string> _words = new List<string>();
        /// <summary>
        /// The finish line in characters, found by summing each word's length plus one.
        /// </summary>
        private int _totalChars;
        private int _wordIndex;
        private double _playerCharsDone;
        /// <summary>
        /// Kept as a double because each bot tick adds a fraction of a character.
        /// </summary>
        private double _botCharsDone;
        private int _selectedLevel = 1;
        private int _mistakes;
        private int _wordsTyped;
        private bool _isRunning;
        /// <summary>
        /// Makes sure FinishRace acts only once, even if both the bot tick and a player submission
        /// reach the finish.
        /// </summary>
        private bool _raceFinished;
        /// <summary>
        /// Elapsed time comes from the wall clock rather than from counting ticks, so a late tick
        /// does not skew the time.
        /// </summary>
        private DateTime _startTime;
        private TimeSpan _elapsed;

        public WordRaceWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
            _settings = _dataService.GetSettings() ?? new AppSettings();
            _botTimer.Interval = TimeSpan.FromMilliseconds(150);
            _botTimer.Tick += BotTimer_Tick;
            _clockTimer.Interval = TimeSpan.FromSeconds(1);
            _clockTimer.Tick += ClockTimer_Tick;
            Closed += (s, e) => { _isRunning = false; _botTimer.Stop(); _clockTimer.Stop(); };
            ShowLevelSelectScreen();
        }

        private void ShowLevelSelectScreen()
        {
            OverlayTitle.Text = "🏁 Word Race";
            // The stored level is clamped to MaxLevel. That level sets the buttons and the rival
            // pace shown in the message.
            int unlocked = Math.Min(GameDifficulty.MaxLevel, _dataService.GetGameLevel(_currentUser, GameType.WordRace));
            OverlayMessage.Text = "Type each word correctly to move forward and beat the rival to the finish line!\nPick a level - the rival gets faster each level (Level " + unlocked + " pace: " + GameDifficulty.WordRaceBotWpm(unlocked).ToString("F0") + " WPM).";
            OverlayButtonsPanel.Children.Clear();
            for (int i = 1; i <= unlocked; i++)
            {
                OverlayButtonsPanel.Children.Add(CreateLevelButton(i, locked: false));
            }
            if (unlocked < GameDifficulty.MaxLevel)
            {
                OverlayButtonsPanel.Children.Add(CreateLevelButton(unlocked + 1, locked: true));
            }
            OverlayBorder.Visibility = Visibility.Visible;
        }

        private Button CreateLevelButton(int level, bool locked)
        {
            var btn = new Button
            {
                Content = locked ? $"🔒 Lv {level}" : $"Lv {level}",
                Margin = new Thickness(6),
                Padding = new Thickness(18, 10, 18, 10),
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Background = locked ? new SolidColorBrush(Color.FromRgb(68, 68, 68)) : new SolidColorBrush(Color.FromRgb(155, 89, 182)),
                Foreground = locked ? Brushes.Gray : Brushes.White,
                BorderThickness = new Thickness(0),
                IsEnabled = !locked,
                Cursor = Cursors.Hand
            };
            // Each button captures its own level parameter and starts that level.
            btn.Click += (s, e) => StartLevel(level);
            return btn;
        }

        private void StartLevel(int level)
        {
            _selectedLevel = level;
            LevelText.Text = level.ToString();
            // Word Race uses plain words only - no "hard" words.
            _words = GameWordBank.RandomWords(WordCount, hard: false);
            _totalChars = 0;
            foreach (string w in _words)
            {
                // For example, the words "cat" and "house" add 4 + 6 = 10 characters to the total.
                _totalChars += w.Length + 1;     // +1 for the space that ends each word
            }
            _wordIndex = 0;
            _playerCharsDone = 0;
            _botCharsDone = 0;
            _mistakes = 0;
            _wordsTyped = 0;
            _raceFinished = false;
            _elapsed = TimeSpan.Zero;
            // Reset both tracks to the start, since the previous race may have left them
            // part-filled.
            PlayerTrackFill.Width = 0;
            BotTrackFill.Width = 0;
            PlayerMarker.Margin = new Thickness(0, 0, 0, 0);
            BotMarker.Margin = new Thickness(0, 0, 0, 0);
            FeedbackText.Text = "";
            TimerText.Text = "00:00";
            OverlayBorder.Visibility = Visibility.Collapsed;
            InputBox.IsEnabled = true;
            InputBox.Text = "";
            InputBox.Focus();
            // Needs RandomWords to return at least one word, because the first word is shown by
            // index.
            CurrentWordText.Text = _words[0];
            _isRunning = true;
            // The start time is set just before the timers start, so the first clock tick measures
            // from the real start of the race.
            _startTime = DateTime.Now;
            _botTimer.Start();
            _clockTimer.Start();
        }

        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            // The format string escapes the colon, giving a display such as 01:05.
            _elapsed = DateTime.Now - _startTime;
            TimerText.Text = _elapsed.ToString(@"mm\:ss");
        }

        private void BotTimer_Tick(object sender, EventArgs e)
        {
            if (!_isRunning)
            {
                return;
            }
            // WPM -> characters per second (WPM × 5 chars ÷ 60 seconds), times the 0.15s tick interval.
            double charsPerSecond = GameDifficulty.WordRaceBotWpm(_selectedLevel) * 5.0 / 60.0;
            _botCharsDone += charsPerSecond * 0.15;
            UpdateTrack(BotTrackFill, BotMarker, BotTrackGrid, _botCharsDone);
            // Reaching the total ends the race as a loss for the player. The _raceFinished guard
            // stops any second call.
            if (_botCharsDone >= _totalChars)
            {
                FinishRace(playerWon: false);
            }
        }

        private void UpdateTrack(Rectangle fill, FrameworkElement marker, FrameworkElement trackGrid, double charsDone)
        {
            // The fraction is held at 1 so an overshoot never draws past the end. It is 0 when
            // there are no characters, which avoids a divide by zero.
            double fraction = Math.Min(1.0, _totalChars > 0 ? charsDone / _totalChars : 0);
            // ActualWidth is 0 before layout, so a width of 800 is assumed until the grid has been
            // measured.
            double trackWidth = trackGrid.ActualWidth > 0 ? trackGrid.ActualWidth : 800;
            fill.Width = fraction * trackWidth;
            // The marker sits 15 units behind the end of the fill, but never left of 0. For
            // example, a fraction of 0.5 on a 600-wide track gives a fill of 300 and a marker at
            // 285.
            marker.Margin = new Thickness(Math.Max(0, fraction * trackWidth - 15), 0, 0, 0);
        }

        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isRunning)
            {
                return;
            }
            // Space or Enter submits the current word.
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                // Marking the key as handled keeps the space or newline out of the input box.
                e.Handled = true;
                SubmitWord();
            }
        }

        private void SubmitWord()
        {
            // Stops submissions once every word is done. Without it, the index below would run
            // past the end of the list.
            if (_wordIndex >= _words.Count)
            {
                return;
            }
            string typed = InputBox.Text.Trim();
            // Blank input is ignored, so stray spaces do not count as mistakes.
            if (typed.Length == 0)
            {
                return;
            }
            string expected = _words[_wordIndex];
            // Uses an ordinal, case-insensitive match, so capitalisation does not matter.
            if (string.Equals(typed, expected, StringComparison.OrdinalIgnoreCase))
            {
                _playerCharsDone += expected.Length + 1;   // the word plus the space that ended it
                _wordsTyped++;
                _wordIndex++;
                FeedbackText.Text = "";
                _soundService.PlayKeystroke(_settings, isCorrect: true);
                UpdateTrack(PlayerTrackFill, PlayerMarker, PlayerTrackGrid, _playerCharsDone);
                // After the last correct word both conditions hold together, since the player's
                // characters then equal the total.
                if (_wordIndex >= _words.Count || _playerCharsDone >= _totalChars)
                {
                    FinishRace(playerWon: true);
                }
                else
                {
                    CurrentWordText.Text = _words[_wordIndex];
                    InputBox.Text = "";
                }
            }
            else
            {
                // A miss does not advance the index, so the same word stays on screen until it is
                // typed correctly.
                _mistakes++;
                FeedbackText.Text = "✗ Try again";
                _soundService.PlayKeystroke(_settings, isCorrect: false);
                InputBox.Text = "";
            }
        }

        private void FinishRace(bool playerWon)
        {
            if (_raceFinished)
            {
                return;
            }
            _raceFinished = true;
            _isRunning = false;
            _botTimer.Stop();
            _clockTimer.Stop();
            InputBox.IsEnabled = false;
            _elapsed = DateTime.Now - _startTime;
            // Elapsed time is held to at least 0.01 minutes (0.6 s), which keeps the WPM division
            // finite.
            double minutes = Math.Max(0.01, _elapsed.TotalMinutes);   // avoid divide-by-zero on instant finishes
            // Counts the player's characters, spaces included. For example, 100 characters in 2
            // minutes gives 100 / 5 / 2 = 10 WPM.
            double wordsPerMinute = (_playerCharsDone / 5.0) / minutes;
            int totalAttempted = _wordsTyped + _mistakes;
            // Compares correct words with all submissions. For example, 20 correct and 5 misses
            // gives 80%.
            double accuracy = totalAttempted > 0 ? (_wordsTyped / (double)totalAttempted) * 100.0 : 0;
            // Ten points per completed word, plus 50 for a win. A full 20-word win scores 250.
            int score = _wordsTyped * 10 + (playerWon ? 50 : 0);
            // For example, a win with 20 words gives 5 + 15 + 10 = 30 XP. A loss after 7 words
            // gives 5 + 5 + 3 = 13 XP, since 7 / 2 is 3 in integer division.
            int xpEarned = 5 + (playerWon ? 15 : 5) + Math.Min(10, _wordsTyped / 2);   // winning a race is worth more XP
            _currentUser.XP += xpEarned;
            _dataService.UpdateUser(_currentUser);
            var gameScore = new GameScore
            {
                UserId = _currentUser.Id,
                GameType = GameType.WordRace,
                Score = score,
                Wpm = wordsPerMinute,
                Accuracy = accuracy,
                Won = playerWon
            };
            _dataService.AddGameScore(gameScore);

            // Beating the rival unlocks the next level (only if you just played your top unlocked one).
            bool unlockedNewLevel = false;
            int currentUnlocked = _dataService.GetGameLevel(_currentUser, GameType.WordRace);
            // Progress moves up only after a win on the highest unlocked level, and only while
            // that level is below MaxLevel.
            if (playerWon && _selectedLevel == currentUnlocked && currentUnlocked < GameDifficulty.MaxLevel)
            {
                _dataService.SetGameLevel(_currentUser, GameType.WordRace, currentUnlocked + 1);
                unlockedNewLevel = true;
            }

            _soundService.PlayComplete(_settings);
            OverlayTitle.Text = playerWon ? $"🏆 Level {_selectedLevel} Won!" : "🤖 Rival Wins";
            string unlockLine = unlockedNewLevel ? $"\n🔓 Level {_selectedLevel + 1} unlocked!" : "";
            OverlayMessage.Text = $"Words completed: {_wordsTyped}/{_words.Count}\nWPM: {wordsPerMinute:F1}   Accuracy: {accuracy:F1}%\n+{xpEarned} XP earned{unlockLine}";
            OverlayButtonsPanel.Children.Clear();
            var continueBtn = new Button
            {
                Content = "➡ Continue",
                Padding = new Thickness(25, 12, 25, 12),
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Color.FromRgb(155, 89, 182)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand
            };
            // Going back to the picker reads the unlocked level again, so a new unlock appears at
            // once.
            continueBtn.Click += (s, e) => ShowLevelSelectScreen();
            OverlayButtonsPanel.Children.Add(continueBtn);
            OverlayBorder.Visibility = Visibility.Visible;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            _isRunning = false;
            // Both timers are stopped so neither ticks while the window is closing.
            _botTimer.Stop();
            _clockTimer.Stop();
            Close();
        }
    }
}
