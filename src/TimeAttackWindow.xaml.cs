/*
 * A 60-second typing game. Each round shows a random word, and Space or Enter submits what was
 * typed. The word is compared without regard to case, and a new word follows whether the answer
 * was right or wrong. The constructor wires a one-second countdown and shows the level picker
 * overlay. StartLevel resets all counters and starts the countdown. When the countdown reaches
 * zero, EndGame works out accuracy, WPM, score and XP, saves the user and a GameScore through
 * DataService, and may unlock the next level. The _isRunning flag gates keyboard input, so keys
 * pressed between rounds are ignored.
 */
using System;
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
    /// TIME ATTACK — type as many words as possible within a 60-second window.
    /// Unlike Word Race, a missed word is not retried.
    /// </summary>
    public partial class TimeAttackWindow : Window
    {
        private readonly DataService _dataService;
        private readonly AppSettings _settings;
        private readonly SoundService _soundService = new SoundService();
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler can update controls directly.
        /// </summary>
        private readonly DispatcherTimer _countdownTimer = new DispatcherTimer();
        private readonly Random _rng = new Random();
        private User _currentUser;
        private const int GameDurationSeconds = 60;
        /// <summary>
        /// Counts down from 60 once per tick. StartLevel restores it before each round.
        /// </summary>
        private int _secondsLeft = GameDurationSeconds;
        private int _selectedLevel = 1;
        /// <summary>
        /// True only while a round is live. It is checked before every submission, so key presses
        /// on the overlay screens do nothing.
        /// </summary>
        private bool _isRunning;
        private string _currentWord = "";
        private int _correctWords;
        private int _wrongWords;
        private int _correctChars;      // chars across CORRECTLY typed words, for WPM
        private int _totalTypedChars;   // all chars typed, right or wrong

        public TimeAttackWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
            _settings = _dataService.GetSettings() ?? new AppSettings();
            _countdownTimer.Interval = TimeSpan.FromSeconds(1);
            _countdownTimer.Tick += CountdownTimer_Tick;
            // Stops the countdown when the window closes, so no further ticks reach a closed
            // window.
            Closed += (s, e) => { _isRunning = false; _countdownTimer.Stop(); };
            ShowLevelSelectScreen();
        }

        private void ShowLevelSelectScreen()
        {
            OverlayTitle.Text = "⏱️ Time Attack";
            // The stored level is clamped to MaxLevel, and that clamped value is used for the
            // buttons and the pass goal. For example, a stored level of 3 below the max gives
            // enabled buttons Lv 1 to Lv 3 and one disabled, locked Lv 4.
            int unlocked = Math.Min(GameDifficulty.MaxLevel, _dataService.GetGameLevel(_currentUser, GameType.TimeAttack));
            int passGoal = GameDifficulty.TimeAttackPassThreshold(unlocked);
            OverlayMessage.Text = $"Type as many words as you can in 60 seconds. Press Space or Enter after each word.\nPick a level to begin (Level {unlocked} needs {passGoal} correct words to pass).";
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
                Background = locked ? new SolidColorBrush(Color.FromRgb(68, 68, 68)) : new SolidColorBrush(Color.FromRgb(52, 152, 219)),
                Foreground = locked ? Brushes.Gray : Brushes.White,
                BorderThickness = new Thickness(0),
                IsEnabled = !locked,
                Cursor = Cursors.Hand
            };
            // The lambda captures the method's own level parameter, so each button starts the
            // level it shows.
            btn.Click += (s, e) => StartLevel(level);
            return btn;
        }

        private void StartLevel(int level)
        {
            _selectedLevel = level;
            LevelText.Text = level.ToString();
            _secondsLeft = GameDurationSeconds;
            _correctWords = 0;
            _wrongWords = 0;
            _correctChars = 0;
            _totalTypedChars = 0;
            WordsText.Text = "0";
            TimerText.Text = _secondsLeft.ToString();
            TimerText.Foreground = Brushes.White;
            FeedbackText.Text = "";
            OverlayBorder.Visibility = Visibility.Collapsed;
            InputBox.IsEnabled = true;
            InputBox.Text = "";
            InputBox.Focus();
            // NextWord also clears the input box, so a word is on screen before input is accepted.
            NextWord();
            // The flag is raised before the timer starts, so the first tick already sees a running
            // round.
            _isRunning = true;
            _countdownTimer.Start();
        }

        private void NextWord()
        {
            // Time Attack varies word difficulty by level.
            bool hard = _rng.NextDouble() < GameDifficulty.TimeAttackHardWordChance(_selectedLevel);
            _currentWord = GameWordBank.RandomWord(hard);
            CurrentWordText.Text = _currentWord;
            InputBox.Text = "";
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            _secondsLeft--;
            TimerText.Text = _secondsLeft.ToString();
            // At 10 seconds or fewer the timer text turns orange-red. It turns white again only
            // when StartLevel runs.
            if (_secondsLeft <= 10)
            {
                TimerText.Foreground = Brushes.OrangeRed;
            }
            // After 60 ticks the count reaches 0 and the round ends. Using <= also covers any
            // count that dips below zero.
            if (_secondsLeft <= 0)
            {
                EndGame();
            }
        }

        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isRunning)
            {
                return;
            }
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                // Marking the key as handled keeps the space or newline out of the text box before
                // the word is read.
                e.Handled = true;
                SubmitWord();
            }
        }

        private void SubmitWord()
        {
            string typed = InputBox.Text.Trim();
            // Blank or whitespace-only input is ignored, so extra spaces neither count as a miss
            // nor skip the word.
            if (typed.Length == 0)
            {
                return;
            }
            _totalTypedChars += typed.Length;
            // Uses an ordinal, case-insensitive match, so "Apple" counts as correct for "apple".
            if (string.Equals(typed, _currentWord, StringComparison.OrdinalIgnoreCase))
            {
                _correctWords++;
                // Only correctly typed words feed the WPM figure. Misses add to the miss count
                // alone.
                _correctChars += _currentWord.Length;
                WordsText.Text = _correctWords.ToString();
                FeedbackText.Text = "✓ Correct!";
                FeedbackText.Foreground = Brushes.LightGreen;
                _soundService.PlayKeystroke(_settings, isCorrect: true);
            }
            else
            {
                _wrongWords++;
                FeedbackText.Text = $"✗ It was \"{_currentWord}\"";
                FeedbackText.Foreground = Brushes.OrangeRed;
                _soundService.PlayKeystroke(_settings, isCorrect: false);
            }
            // A missed word is not retried: the next word replaces it at once.
            NextWord();
        }

        private void EndGame()
        {
            _isRunning = false;
            _countdownTimer.Stop();
            InputBox.IsEnabled = false;
            int totalAttempted = _correctWords + _wrongWords;
            // Accuracy is counted in whole words, not characters. For example, 18 correct and 2
            // missed gives 90%. With no submissions it is 0.
            double accuracy = totalAttempted > 0 ? (_correctWords / (double)totalAttempted) * 100.0 : 0;
            // With a 60-second game the divisor is 1. For example, 150 correct characters gives
            // 150 / 5 = 30 WPM.
            double wordsPerMinute = (_correctChars / 5.0) / (GameDurationSeconds / 60.0);   // standard WPM formula over the 60-second window
            int score = _correctWords * 10;
            // Integer division sets the XP bonus. For example, 25 correct words gives a score of
            // 250, then 250 / 20 = 12, for 17 XP. The bonus stops growing at 20, from 40 correct
            // words onward.
            int participationXp = 5 + Math.Min(20, score / 20);
            // XP is awarded whether or not the level is passed, and the user is saved before the
            // score.
            _currentUser.XP += participationXp;
            _dataService.UpdateUser(_currentUser);

            int passGoal = GameDifficulty.TimeAttackPassThreshold(_selectedLevel);
            bool won = _correctWords >= passGoal;
            var gameScore = new GameScore
            {
                UserId = _currentUser.Id,
                GameType = GameType.TimeAttack,
                Score = score,
                Wpm = wordsPerMinute,
                Accuracy = accuracy,
                Won = won
            };
            _dataService.AddGameScore(gameScore);

            bool unlockedNewLevel = false;
            int currentUnlocked = _dataService.GetGameLevel(_currentUser, GameType.TimeAttack);
            // Only a pass on the highest unlocked level, while that level is below MaxLevel,
            // advances progress. Replaying an easier level never unlocks anything.
            if (won && _selectedLevel == currentUnlocked && currentUnlocked < GameDifficulty.MaxLevel)
            {
                _dataService.SetGameLevel(_currentUser, GameType.TimeAttack, currentUnlocked + 1);
                unlockedNewLevel = true;
            }

            _soundService.PlayComplete(_settings);
            OverlayTitle.Text = won ? $"🎉 Level {_selectedLevel} Complete!" : "⏹ Time's Up!";
            string unlockLine = unlockedNewLevel ? $"\n🔓 Level {_selectedLevel + 1} unlocked!" : "";
            string tryAgainLine = won ? "" : $"\nNeeded {passGoal} correct words to pass this level.";
            OverlayMessage.Text = $"Words typed: {_correctWords} correct, {_wrongWords} missed\nWPM: {wordsPerMinute:F1}   Accuracy: {accuracy:F1}%\n+{participationXp} XP earned{unlockLine}{tryAgainLine}";
            OverlayButtonsPanel.Children.Clear();
            var continueBtn = new Button
            {
                Content = "➡ Continue",
                Padding = new Thickness(25, 12, 25, 12),
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Background = new SolidColorBrush(Color.FromRgb(52, 152, 219)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand
            };
            // Going back to the picker reads the unlocked level again, so a newly unlocked level
            // shows up as an enabled button.
            continueBtn.Click += (s, e) => ShowLevelSelectScreen();
            OverlayButtonsPanel.Children.Add(continueBtn);
            OverlayBorder.Visibility = Visibility.Visible;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            _isRunning = false;
            // Stopping the timer here and again in the Closed handler does no harm. Stop on a
            // timer that has already stopped does nothing.
            _countdownTimer.Stop();
            Close();
        }
    }
}
