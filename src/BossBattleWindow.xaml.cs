/*
 * Runs a typing duel against a boss at a chosen level: the player clears words by typing them and
 * pressing Enter or Space, while a timer deals periodic damage. The constructor wires up the timer
 * and shows the level-select overlay, and a level button calls StartLevel, which resets HP and
 * counters, picks the first word and starts the timer. SubmitWord and BossAttackTimer_Tick both
 * lower HP and call EndBattle once either side reaches zero or less. EndBattle records XP and a
 * GameScore through DataService, may unlock the next level, then offers a Continue button back to
 * level select. _isRunning gates input and timer ticks, while _battleOver keeps EndBattle from
 * running twice.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using BribeRo.Models;
using BribeRo.Services;
using WpfColor = System.Windows.Media.Color;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace BribeRo
{
    public partial class BossBattleWindow : Window
    {
        private readonly DataService _dataService;
        private readonly AppSettings _settings;
        private readonly SoundService _soundService = new SoundService();
        private User _currentUser;
        private readonly DispatcherTimer _bossAttackTimer = new DispatcherTimer();
        private readonly Random _rng = new Random();

        private int _selectedLevel = 1;
        private int _maxHp = 100;
        private int _bossHp = 100;
        private int _playerHp = 100;

        private string _currentWord = "";
        private DateTime _wordStartTime;
        private int _totalDamageDealt;
        private int _wordsHit;
        private int _wordsMissed;
        private bool _isRunning;
        private bool _battleOver;
        private DateTime _startTime;

        public BossBattleWindow(User user, DataService dataService)
        {
            InitializeComponent();
            _currentUser = user;
            _dataService = dataService;
            // Falls back to default settings when the service returns null, so the sound calls
            // receive a settings object.
            _settings = _dataService.GetSettings() ?? new AppSettings();

            _bossAttackTimer.Tick += BossAttackTimer_Tick;
            // HP bar fills are sized in pixels from the track widths, so they are recomputed
            // whenever the window is resized.
            SizeChanged += (s, e) => UpdateHpBars();
            // Stops the timer on close so that no further attack ticks run against a closed
            // window.
            Closed += (s, e) => { _isRunning = false; _bossAttackTimer.Stop(); };
            ShowLevelSelectScreen();
        }

        private void ShowLevelSelectScreen()
        {
            OverlayTitle.Text = "⚔️ Boss Battle";
            // The stored level is clamped to MaxLevel, so a larger stored value still shows at
            // most MaxLevel buttons.
            int maxUnlocked = Math.Min(GameDifficulty.MaxLevel, _dataService.GetGameLevel(_currentUser, GameType.BossBattle));
            OverlayMessage.Text = "Type each word correctly and fast to damage the boss. Miss a word and the boss hits back!\n" +
                                  $"Pick a level - Level {maxUnlocked} boss has {GameDifficulty.BossMaxHp(maxUnlocked)} HP.";

            OverlayButtonsPanel.Children.Clear();
            // Shows one enabled button per unlocked level, then one disabled preview button for
            // the next level unless the cap is reached; for example, maxUnlocked 3 below the cap
            // gives Lv 1, Lv 2, Lv 3 and a locked Lv 4.
            for (int lvl = 1; lvl <= maxUnlocked; lvl++)
                OverlayButtonsPanel.Children.Add(CreateLevelButton(lvl, locked: false));
            if (maxUnlocked < GameDifficulty.MaxLevel)
                OverlayButtonsPanel.Children.Add(CreateLevelButton(maxUnlocked + 1, locked: true));

            OverlayBorder.Visibility = Visibility.Visible;
        }

        private System.Windows.Controls.Button CreateLevelButton(int level, bool locked)
        {
            var btn = new System.Windows.Controls.Button
            {
                Content = locked ? $"🔒 Lv {level}" : $"Lv {level}",
                Margin = new Thickness(6),
                Padding = new Thickness(18, 10, 18, 10),
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Background = locked ? new System.Windows.Media.SolidColorBrush(WpfColor.FromRgb(68, 68, 68)) : new System.Windows.Media.SolidColorBrush(WpfColor.FromRgb(231, 76, 60)),
                Foreground = locked ? System.Windows.Media.Brushes.Gray : System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                IsEnabled = !locked,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // The lambda captures this call's level parameter, so each button starts its own
            // level.
            btn.Click += (s, e) => StartLevel(level);
            return btn;
        }

        /// <summary>
        /// Resets all per-battle state, because one window and one timer are reused across battles;
        /// player HP is fixed at 100 on every level, while boss HP comes from the level.
        /// </summary>
        private void StartLevel(int level)
        {
            _selectedLevel = level;
            LevelText.Text = level.ToString();

            _maxHp = GameDifficulty.BossMaxHp(level);
            _bossHp = _maxHp;
            _playerHp = 100;
            _totalDamageDealt = 0;
            _wordsHit = 0;
            _wordsMissed = 0;
            _battleOver = false;

            UpdateHpBars();
            FeedbackText.Text = "";

            OverlayBorder.Visibility = Visibility.Collapsed;
            InputBox.IsEnabled = true;
            InputBox.Text = "";
            InputBox.Focus();

            // The first word is shown before _isRunning becomes true, and the key handler ignores
            // input until then.
            NextWord();

            _isRunning = true;
            _startTime = DateTime.Now;
            // The interval is set again before each start because the same timer instance is
            // reused for every level.
            _bossAttackTimer.Interval = TimeSpan.FromMilliseconds(GameDifficulty.BossAttackIntervalMs(level));
            _bossAttackTimer.Start();
        }

        private void NextWord()
        {
            // Compares a uniform roll in [0,1) against the level's hard-word chance; a chance of
            // 0.3 gives a hard word on roughly 30% of draws.
            bool hard = _rng.NextDouble() < GameDifficulty.BossHardWordChance(_selectedLevel);
            _currentWord = GameWordBank.RandomWord(hard);
            CurrentWordText.Text = _currentWord;
            _wordStartTime = DateTime.Now;
            InputBox.Text = "";
        }

        private void UpdateHpBars()
        {
            // HP is clamped at zero so that overkill shows an empty bar, not a negative width; a
            // boss at -5 of 120 gives ratio 0.
            double bossRatio = Math.Max(0, _bossHp) / (double)_maxHp;
            double playerRatio = Math.Max(0, _playerHp) / 100.0;

            // Before layout the tracks report ActualWidth 0, so 800 is used as a provisional width
            // until a SizeChanged event recomputes the fills.
            double bossTrackWidth = BossHpTrack.ActualWidth > 0 ? BossHpTrack.ActualWidth : 800;
            double playerTrackWidth = PlayerHpTrack.ActualWidth > 0 ? PlayerHpTrack.ActualWidth : 800;

            BossHpFill.Width = bossRatio * bossTrackWidth;
            PlayerHpFill.Width = playerRatio * playerTrackWidth;

            BossHpLabel.Text = $"{Math.Max(0, _bossHp)} / {_maxHp}";
            PlayerHpLabel.Text = $"{Math.Max(0, _playerHp)} / 100";
        }

        private void BossAttackTimer_Tick(object sender, EventArgs e)
        {
            // A tick that arrives after the battle has ended is ignored.
            if (!_isRunning) return;

            _playerHp -= GameDifficulty.BossAttackDamage(_selectedLevel);
            UpdateHpBars();
            FeedbackText.Text = "👹 The boss attacks!";
            FeedbackText.Foreground = System.Windows.Media.Brushes.OrangeRed;
            // Uses the same sound call as a missed word, with false.
            _soundService.PlayKeystroke(_settings, false);

            // HP can go below zero here; UpdateHpBars clamps it for display only.
            if (_playerHp <= 0)
                EndBattle(playerWon: false);
        }

        private void InputBox_PreviewKeyDown(object sender, WpfKeyEventArgs e)
        {
            if (!_isRunning) return;

            // Marking the key handled keeps the space or newline out of the box, and the text
            // typed so far is submitted instead.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
                SubmitWord();
            }
        }

        private void SubmitWord()
        {
            string typed = InputBox.Text.Trim();
            // Empty or whitespace-only input is ignored rather than counted as a miss.
            if (typed.Length == 0) return;

            // The comparison ignores case, so "Dragon" matches "dragon".
            if (string.Equals(typed, _currentWord, StringComparison.OrdinalIgnoreCase))
            {
                double typingSeconds = (DateTime.Now - _wordStartTime).TotalSeconds;
                // Damage is 8 plus the word length capped at 10, plus 5 if typed within 2 seconds
                // of the word appearing; a 6-letter word in 1.5 s deals 8+6+5 = 19, and a
                // 14-letter word in 3 s deals 8+10 = 18.
                int damage = 8 + Math.Min(10, _currentWord.Length);
                if (typingSeconds < 2.0) damage += 5;

                _bossHp -= damage;
                _totalDamageDealt += damage;
                _wordsHit++;

                FeedbackText.Text = $"⚔️ Hit for {damage} damage!";
                FeedbackText.Foreground = System.Windows.Media.Brushes.LightGreen;
                _soundService.PlayKeystroke(_settings, true);
                UpdateHpBars();

                // Returning before NextWord leaves the defeated boss's last word on screen under
                // the result overlay.
                if (_bossHp <= 0)
                {
                    EndBattle(playerWon: true);
                    return;
                }
                NextWord();
            }
            else
            {
                _wordsMissed++;
                // A wrong word costs a flat 4 HP on every level, and a new word replaces it with
                // no retry.
                _playerHp -= 4;
                FeedbackText.Text = "✗ Missed! It was \"" + _currentWord + "\"";
                FeedbackText.Foreground = System.Windows.Media.Brushes.OrangeRed;
                _soundService.PlayKeystroke(_settings, false);
                UpdateHpBars();

                if (_playerHp <= 0)
                {
                    EndBattle(playerWon: false);
                    return;
                }
                NextWord();
            }
        }

        private void EndBattle(bool playerWon)
        {
            // The guard keeps results from being recorded twice if a tick and a submission both
            // bring HP to zero.
            if (_battleOver) return;
            _battleOver = true;
            _isRunning = false;
            _bossAttackTimer.Stop();
            InputBox.IsEnabled = false;

            // Elapsed time is floored at 0.01 minutes so the rate never divides by zero; wpm here
            // counts correctly typed words, not characters.
            double totalMinutes = Math.Max(0.01, (DateTime.Now - _startTime).TotalMinutes);
            int totalAttempted = _wordsHit + _wordsMissed;
            // Accuracy is 0 when nothing was submitted; 9 hits and 3 misses give 75%.
            double accuracy = totalAttempted > 0 ? (_wordsHit / (double)totalAttempted) * 100 : 0;
            double wpm = _wordsHit / totalMinutes;

            // Score is total damage plus 40 for a win; XP is 5, plus 20 for a win or 5 for a loss,
            // plus hits capped at 10, so a win with 12 hits earns 5+20+10 = 35.
            int finalScore = _totalDamageDealt + (playerWon ? 40 : 0);
            int xpEarned = 5 + (playerWon ? 20 : 5) + Math.Min(10, _wordsHit);

            _currentUser.XP += xpEarned;
            _dataService.UpdateUser(_currentUser);

            var gameScore = new GameScore
            {
                UserId = _currentUser.Id,
                GameType = GameType.BossBattle,
                Score = finalScore,
                Wpm = wpm,
                Accuracy = accuracy,
                Won = playerWon
            };
            _dataService.AddGameScore(gameScore);

            bool unlockedNextLevel = false;
            // Progress advances only when the beaten level is the highest unlocked one and is
            // below the cap, so replaying a lower level changes nothing.
            int maxUnlocked = _dataService.GetGameLevel(_currentUser, GameType.BossBattle);
            if (playerWon && _selectedLevel == maxUnlocked && maxUnlocked < GameDifficulty.MaxLevel)
            {
                _dataService.SetGameLevel(_currentUser, GameType.BossBattle, maxUnlocked + 1);
                unlockedNextLevel = true;
            }

            _soundService.PlayComplete(_settings);

            OverlayTitle.Text = playerWon ? $"🏆 Level {_selectedLevel} Boss Defeated!" : "💀 You Were Defeated";
            string unlockLine = unlockedNextLevel ? $"\n🔓 Level {_selectedLevel + 1} unlocked!" : "";
            OverlayMessage.Text = $"Damage dealt: {_totalDamageDealt}\n" +
                                  $"Words hit: {_wordsHit}   Accuracy: {accuracy:F1}%\n+{xpEarned} XP earned{unlockLine}";

            OverlayButtonsPanel.Children.Clear();
            var backBtn = new System.Windows.Controls.Button
            {
                Content = "➡ Continue",
                Padding = new Thickness(25, 12, 25, 12),
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Background = new System.Windows.Media.SolidColorBrush(WpfColor.FromRgb(231, 76, 60)),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Continue rebuilds the level list from stored progress, so a newly unlocked level
            // appears at once.
            backBtn.Click += (s, e) => ShowLevelSelectScreen();
            OverlayButtonsPanel.Children.Add(backBtn);

            OverlayBorder.Visibility = Visibility.Visible;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the timer before Close keeps a tick from running while the window is
            // closing.
            _isRunning = false;
            _bossAttackTimer.Stop();
            Close();
        }
    }
}
