/*
 * Runs a typing game in which words fall down a canvas and are cleared by typing them before they
 * reach a ground line. Three dispatcher timers share the _isRunning flag: one moves words and
 * takes lives, one spawns words, and one counts down the session in seconds. Each tick returns
 * early once the flag is false. StartLevel resets state and then starts all three timers. EndGame
 * stops them, stores XP and a score, may unlock the next level, and shows the overlay again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    /// <summary>
    /// Falling Words game:
    /// words drift downward; type each one before it hits the ground.
    /// Miss 3 words and the game is over.
    /// </summary>
    public partial class FallingWordsWindow : Window
    {
        private readonly SoundService _soundService = new();
        private readonly DataService _dataService;
        private readonly AppSettings _settings;
        private User _currentUser;

        private readonly DispatcherTimer _gameTimer = new();
        private readonly DispatcherTimer _spawnTimer = new();
        /// <summary>
        /// Each level lists its live words in spawn order, so the first entry is the oldest word on
        /// screen.
        /// </summary>
        private readonly DispatcherTimer _sessionTimer = new();
        private readonly List<FallingWordItem> _activeWords = new();
        private readonly Random _rng = new();

        private bool _isRunning;
        private int _score;
        private int _lives = MaxLives;
        /// <summary>
        /// Holds the input length seen on the previous TextChanged, so only typed growth counts as
        /// keystrokes.
        /// </summary>
        private int _lastInputLength;
        private int _totalKeystrokes;
        private int _correctChars;
        private DateTime _startTime;
        /// <summary>
        /// Counted down once per second by SessionTimer_Tick; reaching zero counts as surviving the
        /// level.
        /// </summary>
        private int _sessionSecondsLeft;
        private int _selectedLevel = 1;

        private const double GroundOffset = 40;
        private const int MaxLives = 3;
        private const int MaxLevel = GameDifficulty.MaxLevel;

        public FallingWordsWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
            _settings = _dataService.GetSettings() ?? new AppSettings();

            // At 30 ms per tick, the 0.03 factor in GameTimer_Tick makes a word's Speed a distance
            // in pixels per second.
            _gameTimer.Interval = TimeSpan.FromMilliseconds(30);
            _gameTimer.Tick += GameTimer_Tick;

            _spawnTimer.Tick += SpawnTimer_Tick;

            _sessionTimer.Interval = TimeSpan.FromSeconds(1);
            _sessionTimer.Tick += SessionTimer_Tick;

            GameCanvas.SizeChanged += GameCanvas_SizeChanged;
            // Stops the timers when the window closes, so queued ticks no longer touch the
            // controls.
            Closed += (s, e) => { _isRunning = false; _gameTimer.Stop(); _spawnTimer.Stop(); _sessionTimer.Stop(); };

            ShowLevelSelectScreen();
        }

        private void GameCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Puts the ground line GroundOffset above the canvas bottom, the same height
            // GameTimer_Tick uses for misses, and stretches the overlay to cover the canvas.
            GroundLine.Width = GameCanvas.ActualWidth;
            Canvas.SetTop(GroundLine, Math.Max(0, GameCanvas.ActualHeight - GroundOffset));
            OverlayBorder.Width = GameCanvas.ActualWidth;
            OverlayBorder.Height = GameCanvas.ActualHeight;
        }

        #region Level Select

        private void ShowLevelSelectScreen()
        {
            OverlayTitle.Text = "🌧️ Falling Words";
            OverlayMessage.Text = "Type each word before it hits the ground. Miss 3 and it's game over.\nPick a level to begin.";

            // Caps the stored level at MaxLevel; for example, a saved 3 with a higher MaxLevel
            // shows enabled Lv 1 to 3 and a locked Lv 4.
            int savedLevel = Math.Min(MaxLevel, _dataService.GetGameLevel(_currentUser, GameType.FallingWords));
            OverlayButtonsPanel.Children.Clear();
            for (int level = 1; level <= savedLevel; level++)
            {
                OverlayButtonsPanel.Children.Add(CreateLevelButton(level, locked: false));
            }
            if (savedLevel < MaxLevel)
            {
                // The next level is shown as a locked preview; nothing is added past MaxLevel.
                OverlayButtonsPanel.Children.Add(CreateLevelButton(savedLevel + 1, locked: true));
            }

            OverlayBorder.Visibility = Visibility.Visible;
        }

        private Button CreateLevelButton(int level, bool locked)
        {
            var button = new Button
            {
                Content = locked ? $"🔒 Lv {level}" : $"Lv {level}",
                Margin = new Thickness(6),
                Padding = new Thickness(18, 10, 18, 10),
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Background = locked ? new SolidColorBrush(Color.FromRgb(68, 68, 68)) : new SolidColorBrush(Color.FromRgb(46, 204, 113)),
                Foreground = locked ? Brushes.Gray : Brushes.White,
                BorderThickness = new Thickness(0),
                IsEnabled = !locked,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Each button's lambda captures its own loop value of level.
            button.Click += (s, e) => StartLevel(level);
            return button;
        }

        private void StartLevel(int level)
        {
            _selectedLevel = level;
            LevelText.Text = level.ToString();
            // Clears words left from an earlier round before the timers start again.
            ResetGame();
            OverlayBorder.Visibility = Visibility.Collapsed;
            InputBox.IsEnabled = true;
            InputBox.Text = "";
            InputBox.Focus();

            _sessionSecondsLeft = GameDifficulty.FallingWordsSessionSeconds(level);
            _isRunning = true;
            // Marks the start for the WPM figure that EndGame computes.
            _startTime = DateTime.Now;
            _gameTimer.Start();
            // The spawn interval is set per level, each time a level starts.
            _spawnTimer.Interval = TimeSpan.FromMilliseconds(GameDifficulty.FallingWordsSpawnIntervalMs(level));
            _spawnTimer.Start();
            _sessionTimer.Start();
        }

        #endregion

        #region Game Lifecycle

        private void ResetGame()
        {
            foreach (var item in _activeWords)
            {
                GameCanvas.Children.Remove(item.Visual);
            }
            _activeWords.Clear();

            _score = 0;
            _lives = MaxLives;
            _totalKeystrokes = 0;
            _correctChars = 0;
            _lastInputLength = 0;

            ScoreText.Text = "0";
            UpdateLivesDisplay();
        }

        private void UpdateLivesDisplay()
        {
            // Math.Max keeps the repeat count from going negative, since Enumerable.Repeat rejects
            // a negative count.
            LivesText.Text = string.Concat(Enumerable.Repeat("❤️", Math.Max(0, _lives)));
            if (_lives <= 0)
            {
                LivesText.Text = "💔";
            }
        }

        private void SessionTimer_Tick(object? sender, EventArgs e)
        {
            if (!_isRunning) return;
            _sessionSecondsLeft--;
            if (_sessionSecondsLeft <= 0)
            {
                // Running out the clock is a win, even with lives lost.
                EndGame(survivedFullSession: true);
            }
        }

        private void SpawnTimer_Tick(object? sender, EventArgs e)
        {
            if (!_isRunning) return;

            // The level sets the odds of a hard word, which is drawn in orange-red instead of
            // light blue.
            bool isHardWord = _rng.NextDouble() < GameDifficulty.FallingWordsHardWordChance(_selectedLevel);
            string word = GameWordBank.RandomWord(isHardWord);

            var wordText = new TextBlock
            {
                Text = word,
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = isHardWord ? Brushes.OrangeRed : Brushes.LightSkyBlue,
                Background = new SolidColorBrush(Color.FromArgb(160, 22, 33, 62)),
                Padding = new Thickness(8, 4, 8, 4)
            };

            // Guesses the rendered width at 14 px per letter plus padding; "keyboard" gives 8 * 14
            // + 16 = 128, so on an 800 px canvas maxX is 800 - 128 - 10 = 662.
            double estimatedWidth = Math.Max(60, word.Length * 14 + 16);
            double maxX = Math.Max(10, GameCanvas.ActualWidth - estimatedWidth - 10);
            double startX = _rng.NextDouble() * maxX;

            Canvas.SetLeft(wordText, startX);
            // Starts the word at -30, above the visible area, so it slides in from the top.
            Canvas.SetTop(wordText, -30);
            GameCanvas.Children.Add(wordText);

            var item = new FallingWordItem
            {
                Word = word,
                Visual = wordText,
                X = startX,
                Y = -30,
                Speed = GameDifficulty.FallingWordsBaseSpeed(_selectedLevel)
            };
            _activeWords.Add(item);
        }

        private void GameTimer_Tick(object? sender, EventArgs e)
        {
            if (!_isRunning) return;

            double groundY = Math.Max(0, GameCanvas.ActualHeight - GroundOffset);
            var missed = new List<FallingWordItem>();

            foreach (var item in _activeWords)
            {
                // Speed 60 moves a word 60 * 0.03 = 1.8 px per tick.
                item.Y += item.Speed * 0.03;
                Canvas.SetTop(item.Visual, item.Y);

                if (item.Y >= groundY)
                {
                    // Misses are collected first because removing from _activeWords inside its own
                    // foreach would throw.
                    missed.Add(item);
                }
            }

            foreach (var item in missed)
            {
                GameCanvas.Children.Remove(item.Visual);
                _activeWords.Remove(item);
                _lives--;
                UpdateLivesDisplay();

                if (_lives <= 0)
                {
                    EndGame(survivedFullSession: false);
                    // Stops at the final life. Any other missed words stay in the list until
                    // ResetGame clears them.
                    return;
                }
            }
        }

        #endregion

        #region Input

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isRunning) return;

            string typed = InputBox.Text;
            if (typed.Length > _lastInputLength)
            {
                // Only growth is counted: deleting adds nothing, and pasting three letters adds 3.
                _totalKeystrokes += typed.Length - _lastInputLength;
            }
            _lastInputLength = typed.Length;

            // Trimming and lower-casing let "Apple " match the word "apple".
            string normalized = typed.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(normalized)) return;

            // Match the oldest (lowest) active word that equals the typed text
            var match = _activeWords.FirstOrDefault(w => w.Word.ToLowerInvariant() == normalized);
            if (match != null)
            {
                GameCanvas.Children.Remove(match.Visual);
                _activeWords.Remove(match);

                _correctChars += match.Word.Length;
                // Words of 8 or more letters score 15, shorter words 10.
                _score += match.Word.Length >= 8 ? 15 : 10;
                ScoreText.Text = _score.ToString();
                _soundService.PlayKeystroke(_settings, true);

                // Clearing the box raises TextChanged again; that pass sees empty text and returns
                // after zeroing _lastInputLength.
                InputBox.Text = "";
                _lastInputLength = 0;
            }
        }

        #endregion

        #region End Game

        private void EndGame(bool survivedFullSession)
        {
            _isRunning = false;
            _gameTimer.Stop();
            _spawnTimer.Stop();
            _sessionTimer.Stop();

            InputBox.IsEnabled = false;

            // The 0.01 minute floor keeps the division finite when a game ends at once.
            double elapsedMinutes = Math.Max(0.01, (DateTime.Now - _startTime).TotalMinutes);
            // Uses five characters per word; 150 matched characters in 2 minutes gives 30 / 2 = 15
            // WPM.
            double wpm = (_correctChars / 5.0) / elapsedMinutes;
            double accuracy = _totalKeystrokes > 0
                ? Math.Min(100, (_correctChars / (double)_totalKeystrokes) * 100)
                : 0;

            // XP is 5 plus one per 8 points, capped at 20 extra; score 120 gives 5 + 15 = 20, and
            // score 400 gives 25.
            int xpGain = 5 + Math.Min(20, _score / 8);
            _currentUser.XP += xpGain;
            _dataService.UpdateUser(_currentUser);

            var gameScore = new GameScore
            {
                UserId = _currentUser.Id,
                GameType = GameType.FallingWords,
                Score = _score,
                Wpm = wpm,
                Accuracy = accuracy,
                Won = survivedFullSession
            };
            _dataService.AddGameScore(gameScore);

            // Surviving the full session on a level is a win: unlock the next one.
            bool unlockedNextLevel = false;
            int savedLevel = _dataService.GetGameLevel(_currentUser, GameType.FallingWords);
            // Only a win on the highest unlocked level advances progress, so replaying a lower
            // level unlocks nothing.
            if (survivedFullSession && _selectedLevel == savedLevel && savedLevel < MaxLevel)
            {
                _dataService.SetGameLevel(_currentUser, GameType.FallingWords, savedLevel + 1);
                unlockedNextLevel = true;
            }

            _soundService.PlayComplete(_settings);

            OverlayTitle.Text = survivedFullSession ? $"🎉 Level {_selectedLevel} Complete!" : "💔 Game Over";
            string unlockMessage = unlockedNextLevel ? $"\n🔓 Level {_selectedLevel + 1} unlocked!" : "";
            OverlayMessage.Text = $"Final Score: {_score}\nWPM: {wpm:F1}   Accuracy: {accuracy:F1}%\n+{xpGain} XP earned{unlockMessage}";
            OverlayButtonsPanel.Children.Clear();

            var continueButton = new Button
            {
                Content = "➡ Continue",
                Padding = new Thickness(25, 12, 25, 12),
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Color.FromRgb(46, 204, 113)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Returns to level select, which re-reads the saved level and so shows any unlock.
            continueButton.Click += (s, e) => ShowLevelSelectScreen();
            OverlayButtonsPanel.Children.Add(continueButton);

            OverlayBorder.Visibility = Visibility.Visible;
        }

        #endregion

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape leaves without EndGame, so no score or XP is stored for the unfinished
                // round.
                ExitButton_Click(sender, e);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            _isRunning = false;
            _gameTimer.Stop();
            _spawnTimer.Stop();
            _sessionTimer.Stop();
            // Close also raises Closed, whose handler stops the already stopped timers again.
            Close();
        }

        private class FallingWordItem
        {
            public string Word = "";
            public TextBlock? Visual;
            /// <summary>
            /// Y is the canvas top of the visual; it starts at -30 and grows each game tick.
            /// </summary>
            public double X;
            public double Y;
            public double Speed;
        }
    }
}
