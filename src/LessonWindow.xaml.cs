/*
 * Runs one typing drill in a window. The drill text is shown as one Run per character; each
 * keystroke is checked against the next expected character and appended to a typed-so-far string,
 * and a 16 ms timer repaints the highlighting only when a keystroke has marked the display dirty.
 * The lesson goes from waiting for Enter, to typing with a one-second clock that pauses while the
 * window is inactive, to completion. At completion the attempt is scored and stored, and XP,
 * level, weak keys and stats are updated. A results overlay then waits for Enter or Continue,
 * which close with DialogResult true; Exit closes with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BribeRo.Models;
using BribeRo.Services;

namespace BribeRo
{
    public partial class LessonWindow : Window
    {
        private DataService _dataService;
        private SoundService _soundService;
        private User _currentUser;
        private Drill _currentDrill;
        private AppSettings _settings;
        /// <summary>
        /// _targetText is the drill text and _typedText is everything accepted so far. The length
        /// of _typedText is the cursor index, so _typedText[i] always pairs with _targetText[i] and
        /// with _runs[i].
        /// </summary>
        private string _targetText = "";
        private string _typedText = "";
        private int _currentCharIndex = 0;
        /// <summary>
        /// One entry per mismatched keystroke. Entries stay even if that character is later erased
        /// with Backspace; UpdateWeakKeys folds them into the user's stats at completion.
        /// </summary>
        private List<KeyError> _errors = new List<KeyError>();
        /// <summary>
        /// The lesson moves through these flags in order. It starts in _isWaitingToStart,
        /// StartLesson sets _isStarted, CompleteLesson sets _isLessonComplete and clears
        /// _isStarted, and ShowResultsOverlay sets _isWaitingForContinue. Window_KeyDown branches
        /// on them to decide what Enter and other keys mean.
        /// </summary>
        private bool _isStarted = false;
        private bool _isWaitingToStart = true;
        private DateTime _startTime;
        private DispatcherTimer _timer;
        private DispatcherTimer _autosaveTimer;
        private TimeSpan _elapsedTime;
        /// <summary>
        /// These counters only grow. Backspace shortens _typedText but never decrements them, so
        /// the scores at completion count every key pressed, including erased ones.
        /// </summary>
        private int _correctChars = 0;
        private int _errorChars = 0;
        private int _totalKeystrokes = 0;
        private bool _isLessonComplete = false;
        private bool _isWaitingForContinue = false;
        private bool _shouldAutoAdvance = false;
        private bool _levelUnlocked = false;
        /// <summary>
        /// Read-only view of _shouldAutoAdvance, which only ShowResultsOverlay sets, and only when
        /// the attempt passed and DataService reports a next drill.
        /// </summary>
        public  bool ShouldAutoAdvance => _shouldAutoAdvance;

        /// <summary>
        /// Set by every keystroke that changes _typedText and cleared by the refresh timer after a
        /// repaint. Several keys pressed within one 16 ms tick therefore cost a single repaint.
        /// </summary>
        private bool _displayDirty = false;

        /// <summary>
        /// One Run per target character, in order. LineBreak inlines are added to DisplayText but
        /// not to this list, which keeps the indices aligned with _targetText.
        /// </summary>
        private List<Run> _runs = new List<Run>();

        /// <summary>
        /// Keyed by lowercase characters. GetFingerForChar lowers its input before the lookup, so
        /// 'A' and 'a' share an entry.
        /// </summary>
        private Dictionary<char, string> _fingerMap = new Dictionary<char, string>();
        /// <summary>
        /// Maps the finger names used as values in _fingerMap to hex colour strings that
        /// ColorConverter parses in UpdateKeyboardHighlight.
        /// </summary>
        private Dictionary<string, string> _fingerColors = new Dictionary<string, string>();
        private bool _showFingerGuide = true;

        public LessonWindow(User user, Drill drill)
        {
            InitializeComponent();
            _dataService = new DataService();
            _soundService = new SoundService();
            _currentUser = user;
            _currentDrill = drill;
            _targetText = drill.TextContent;

            // Load settings
            _settings = _dataService.GetSettings() ?? new AppSettings();

            // Initialize timer
            _timer = new DispatcherTimer();
            // Fixed one-second ticks: _elapsedTime only advances by whole seconds while this timer
            // runs, and every speed figure is computed from it.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _elapsedTime = TimeSpan.Zero;

            // Initialize autosave
            _autosaveTimer = new DispatcherTimer();
            // Math.Max keeps the interval at one minute or more, so a zero or negative
            // AutosaveInterval setting still yields a usable timer.
            _autosaveTimer.Interval = TimeSpan.FromMinutes(Math.Max(1, _settings.AutosaveInterval));
            _autosaveTimer.Tick += (s, e) => { _dataService.SaveData(); };
            _autosaveTimer.Start();

            // ApplySettings and InitializeFingerMap must run before LoadLesson. BuildDisplayRuns
            // calls UpdateKeyboardHighlight, which reads _showFingerGuide and both finger
            // dictionaries.
            ApplySettings();
            InitializeFingerMap();
            LoadLesson();
            this.Focus();

            // Display refresh timer — repaints highlighting once per frame (60Hz),
            // completely decoupled from keystrokes
            var displayRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            // Repaints happen here rather than in the key handler: Window_KeyDown only flips
            // _displayDirty, and this tick does the full pass over every Run.
            displayRefreshTimer.Tick += (s, e) => {
                if (_displayDirty)
                {
                    UpdateDisplayTextFast();
                    _displayDirty = false;
                }
            };
            displayRefreshTimer.Start();
            // Both timers hold handlers on this window, so they are stopped when it closes to end
            // repaints and saves.
            Closed += (s, e) => { displayRefreshTimer.Stop(); _autosaveTimer.Stop(); };
        }

        private void ApplySettings()
        {
            if (_settings == null) return;

            // A FontSize of zero or less leaves the sizes set in XAML untouched.
            if (_settings.FontSize > 0)
            {
                DisplayText.FontSize = _settings.FontSize;
                InputBox.FontSize = _settings.FontSize;
            }

            // Sets the flag and the toggle from the same setting. Setting IsChecked can fire the
            // toggle's Checked or Unchecked handler, which shows or hides the keyboard again.
            _showFingerGuide = _settings.ShowKeyboard;
            FingerGuideToggle.IsChecked = _settings.ShowKeyboard;
            KeyboardBorder.Visibility = _settings.ShowKeyboard ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fills both lookup tables. Letters, digits and unshifted punctuation map to a finger
        /// name: left-hand names are bare and right-hand names start with "r". Space, newline and
        /// shifted symbols such as ':' have no entry, so they get no key highlight.
        /// </summary>
        private void InitializeFingerMap()
        {
            _fingerMap['q'] = "pinky"; _fingerMap['a'] = "pinky"; _fingerMap['z'] = "pinky"; _fingerMap['1'] = "pinky"; _fingerMap['`'] = "pinky";
            _fingerMap['w'] = "ring"; _fingerMap['s'] = "ring"; _fingerMap['x'] = "ring"; _fingerMap['2'] = "ring";
            _fingerMap['e'] = "middle"; _fingerMap['d'] = "middle"; _fingerMap['c'] = "middle"; _fingerMap['3'] = "middle";
            _fingerMap['r'] = "index"; _fingerMap['f'] = "index"; _fingerMap['v'] = "index"; _fingerMap['4'] = "index"; _fingerMap['5'] = "index";
            _fingerMap['t'] = "index"; _fingerMap['g'] = "index"; _fingerMap['b'] = "index";
            _fingerMap['y'] = "rindex"; _fingerMap['h'] = "rindex"; _fingerMap['n'] = "rindex"; _fingerMap['6'] = "rindex"; _fingerMap['7'] = "rindex";
            _fingerMap['u'] = "rindex"; _fingerMap['j'] = "rindex"; _fingerMap['m'] = "rindex";
            _fingerMap['i'] = "rmiddle"; _fingerMap['k'] = "rmiddle"; _fingerMap[','] = "rmiddle"; _fingerMap['8'] = "rmiddle";
            _fingerMap['o'] = "rring"; _fingerMap['l'] = "rring"; _fingerMap['.'] = "rring"; _fingerMap['9'] = "rring";
            _fingerMap['p'] = "rpinky"; _fingerMap[';'] = "rpinky"; _fingerMap['/'] = "rpinky"; _fingerMap['0'] = "rpinky"; _fingerMap['-'] = "rpinky"; _fingerMap['='] = "rpinky"; _fingerMap['['] = "rpinky"; _fingerMap[']'] = "rpinky"; _fingerMap['\''] = "rpinky";

            // Only these eight names resolve to a colour. A finger name missing here makes
            // UpdateKeyboardHighlight skip the highlight.
            _fingerColors["pinky"] = "#e74c3c";
            _fingerColors["ring"] = "#e67e22";
            _fingerColors["middle"] = "#f1c40f";
            _fingerColors["index"] = "#2ecc71";
            _fingerColors["rindex"] = "#3498db";
            _fingerColors["rmiddle"] = "#2ecc71";
            _fingerColors["rring"] = "#f1c40f";
            _fingerColors["rpinky"] = "#e67e22";
        }

        /// <summary>
        /// Draws the text and leaves the input box hidden and disabled. Nothing can be typed until
        /// Enter triggers StartLesson through Window_KeyDown.
        /// </summary>
        private void LoadLesson()
        {
            BuildDisplayRuns();
            // With empty drill text, the status line keeps whatever text it already had.
            if (_targetText.Length > 0)
            {
                StatusText.Text = "Press Enter to start typing...";
            }
            InputBox.IsEnabled = false;
            InputBox.Visibility = Visibility.Collapsed;

            this.Focus();
        }

        /// <summary>
        /// Rebuilds DisplayText from scratch with every character gray except the first, which gets
        /// the gold cursor style. A newline shows as a gold ↵ glyph followed by a real LineBreak,
        /// so the text wraps where the drill does.
        /// </summary>
        private void BuildDisplayRuns()
        {
            DisplayText.Inlines.Clear();
            _runs.Clear();

            for (int i = 0; i < _targetText.Length; i++)
            {
                var run = new Run();
                char c = _targetText[i];

                if (c == '\n')
                {
                    run.Text = "↵";
                    run.Foreground = new SolidColorBrush(Color.FromRgb(255, 215, 0));
                    run.FontWeight = FontWeights.Bold;
                    run.Background = new SolidColorBrush(Color.FromRgb(52, 73, 94));
                }
                else
                {
                    run.Text = c.ToString();
                    run.Foreground = Brushes.Gray;
                    run.Background = Brushes.Transparent;
                    run.FontWeight = FontWeights.Normal;
                }

                // The cursor style is skipped when the text starts with a newline; that glyph
                // keeps its newline colours.
                if (i == 0 && _targetText[0] != '\n')
                {
                    run.Foreground = Brushes.White;
                    run.Background = Brushes.Gold;
                    run.FontWeight = FontWeights.Bold;
                }

                DisplayText.Inlines.Add(run);
                _runs.Add(run);

                if (c == '\n')
                {
                    DisplayText.Inlines.Add(new LineBreak());
                }
            }

            // Refreshes the counter and keyboard for position zero and scrolls to the top, so a
            // rebuilt text starts from its beginning.
            UpdateProgress();
            UpdateKeyboardHighlight();

            if (TextScrollViewer != null)
            {
                TextScrollViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// Restyles every Run from _typedText, in three bands. Indices below the typed length are
        /// done: green if the typed char matches, red on dark red if not. The index equal to the
        /// typed length is the gold cursor, and later indices are gray. Example: target "cat",
        /// typed "cx" gives c green, a red, t gold.
        /// </summary>
        private void UpdateDisplayTextFast()
        {
            if (_runs.Count == 0) return;

            int typedLen = _typedText.Length;

            for (int i = 0; i < _runs.Count; i++)
            {
                var run = _runs[i];
                char expected = _targetText[i];

                if (i < typedLen)
                {
                    char actual = _typedText[i];

                    // A newline position is drawn green whatever was typed there. A wrong key
                    // pressed where a line break was expected is still recorded in _errors by
                    // Window_KeyDown.
                    if (expected == '\n')
                    {
                        run.Text = "↵";
                        run.Foreground = Brushes.LightGreen;
                        run.Background = Brushes.Transparent;
                        run.FontWeight = FontWeights.Bold;
                    }
                    else if (actual == expected)
                    {
                        run.Text = expected.ToString();
                        run.Foreground = Brushes.LightGreen;
                        run.Background = Brushes.Transparent;
                        run.FontWeight = FontWeights.Normal;
                    }
                    else
                    {
                        run.Text = expected.ToString();
                        run.Foreground = Brushes.Red;
                        run.Background = new SolidColorBrush(Color.FromRgb(139, 0, 0));
                        run.FontWeight = FontWeights.Normal;
                    }
                }
                else if (i == typedLen)
                {
                    if (expected == '\n')
                    {
                        run.Text = "↵";
                        run.Foreground = Brushes.White;
                        run.Background = Brushes.Gold;
                        run.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        run.Text = expected.ToString();
                        run.Foreground = Brushes.White;
                        run.Background = Brushes.Gold;
                        run.FontWeight = FontWeights.Bold;
                    }
                }
                else
                {
                    if (expected == '\n')
                    {
                        run.Text = "↵";
                        run.Foreground = new SolidColorBrush(Color.FromRgb(255, 215, 0));
                        run.Background = Brushes.Transparent;
                        run.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        run.Text = expected.ToString();
                        run.Foreground = Brushes.Gray;
                        run.Background = Brushes.Transparent;
                        run.FontWeight = FontWeights.Normal;
                    }
                }
            }

            // Order matters for the status line. UpdateEnterIndicator writes its Enter prompt
            // first, and UpdateKeyboardHighlight, when the guide is on, replaces it with the
            // shorter "⏎ Press Enter".
            UpdateProgress();
            ScrollIfNeeded();
            UpdateEnterIndicator();
            UpdateKeyboardHighlight();
        }

        /// <summary>
        /// Keeps the cursor character inside a band of the viewport. Scrolling happens only when
        /// the cursor leaves that band, so the text does not jump on every keystroke.
        /// </summary>
        private void ScrollIfNeeded()
        {
            if (TextScrollViewer == null || _runs.Count == 0) return;

            // Clamps to the last Run once the whole text is typed, so the index never passes the
            // end of _runs.
            int cursorPos = Math.Min(_typedText.Length, _runs.Count - 1);
            if (cursorPos < 0) return;

            Rect rect;
            try
            {
                // GetCharacterRect can fail, for example before layout has placed the text; in
                // that case the scroll is skipped for this repaint.
                rect = _runs[cursorPos].ContentStart.GetCharacterRect(LogicalDirection.Forward);
            }
            catch
            {
                return;
            }

            double viewportHeight = TextScrollViewer.ViewportHeight;
            if (viewportHeight <= 0) return;

            // Example: with a 400 px viewport at offset 0, the top margin is 60 and the bottom
            // margin 140, so the band runs from 60 to 260. A cursor at y=300 scrolls to
            // 300-400+140 = 40.
            double topMargin = viewportHeight * 0.15;
            double bottomMargin = viewportHeight * 0.35;
            double visibleTop = TextScrollViewer.VerticalOffset + topMargin;
            double visibleBottom = TextScrollViewer.VerticalOffset + viewportHeight - bottomMargin;

            if (rect.Top < visibleTop)
            {
                double desired = rect.Top - topMargin;
                TextScrollViewer.ScrollToVerticalOffset(Math.Max(0, desired));
            }
            else if (rect.Bottom > visibleBottom)
            {
                double desired = rect.Bottom - viewportHeight + bottomMargin;
                TextScrollViewer.ScrollToVerticalOffset(Math.Max(0, desired));
            }
        }

        /// <summary>
        /// Example: 37 of 150 characters typed gives 24.67 %, shown as "24%" because the cast
        /// truncates, and "37/150".
        /// </summary>
        private void UpdateProgress()
        {
            int total = _targetText.Length;
            int typed = _typedText.Length;
            double percent = total > 0 ? ((double)typed / total) * 100 : 0;

            ProgressBar.Value = percent;
            ProgressPercent.Text = total > 0 ? $"{(int)percent}%" : "0%";

            // Adds ⏎ to the counter when the next expected character is a line break, signalling
            // that only Enter will advance.
            if (typed < total && _targetText[typed] == '\n')
            {
                ProgressText.Text = $"{typed}/{total} ⏎";
            }
            else
            {
                ProgressText.Text = $"{typed}/{total}";
            }
        }

        /// <summary>
        /// Shows the Enter prompt while the cursor sits on a newline. After a line break has been
        /// passed it goes back to "Typing...", but only if the status still holds a ⏎ message, so
        /// other messages such as the pause notice are left alone.
        /// </summary>
        private void UpdateEnterIndicator()
        {
            if (_typedText.Length < _targetText.Length)
            {
                if (_targetText[_typedText.Length] == '\n')
                {
                    StatusText.Text = "⏎ Press Enter to go to the next line";
                    StatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 215, 0));
                    StatusText.FontWeight = FontWeights.Bold;
                }
                else if (StatusText.Text.Contains("⏎"))
                {
                    StatusText.Text = "Typing...";
                    StatusText.Foreground = Brushes.LightGreen;
                    StatusText.FontWeight = FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Resets every key on the on-screen keyboard to the idle colours, then colours the key for
        /// the next expected character with its finger's colour. It does nothing at all while the
        /// guide is off.
        /// </summary>
        private void UpdateKeyboardHighlight()
        {
            if (!_showFingerGuide) return;

            // Reset all keys
            foreach (var key in new[] { Key_Grave, Key_1, Key_2, Key_3, Key_4, Key_5, Key_6, Key_7,
                Key_8, Key_9, Key_0, Key_Minus, Key_Equals, Key_Tab, Key_Q, Key_W, Key_E, Key_R, Key_T,
                Key_Y, Key_U, Key_I, Key_O, Key_P, Key_LBracket, Key_RBracket, Key_Caps, Key_A, Key_S,
                Key_D, Key_F, Key_G, Key_H, Key_J, Key_K, Key_L, Key_Semicolon, Key_Apostrophe,
                Key_ShiftL, Key_Z, Key_X, Key_C, Key_V, Key_B, Key_N, Key_M, Key_Comma, Key_Period,
                Key_Slash, Key_ShiftR })
            {
                // Skips keys that are not yet connected, which lets this run before all named
                // elements exist.
                if (key != null)
                {
                    key.Background = new SolidColorBrush(Color.FromRgb(42, 42, 74));
                    key.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
                    key.FontWeight = FontWeights.Normal;
                }
            }

            int typedLen = _typedText.Length;
            // Once the text is finished or the lesson is complete, the keyboard stays fully reset.
            if (typedLen >= _targetText.Length || _isLessonComplete) return;

            char c = _targetText[typedLen];
            // A newline has no key on this keyboard, so the status line carries the hint instead.
            if (c == '\n')
            {
                StatusText.Text = "⏎ Press Enter";
                StatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 215, 0));
                return;
            }

            string finger = GetFingerForChar(c);
            // Any character without a finger or colour, such as space or '!', leaves every key in
            // the idle style.
            if (finger == null || !_fingerColors.ContainsKey(finger)) return;

            string color = _fingerColors[finger];
            string keyName = GetKeyName(c);
            if (string.IsNullOrEmpty(keyName)) return;

            // Finds the key's TextBlock by its generated XAML field name, built by GetKeyName. The
            // fields generated for named XAML elements are non-public instance fields, hence these
            // flags.
            var field = this.GetType().GetField(keyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (field != null)
            {
                var block = field.GetValue(this) as TextBlock;
                if (block != null)
                {
                    block.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                    block.Foreground = Brushes.White;
                    block.FontWeight = FontWeights.Bold;
                }
            }
        }

        /// <summary>
        /// Builds the name of the field for a character's key: letters of either case become "Key_"
        /// plus the uppercase letter, digits keep their digit, and listed punctuation gets a word
        /// name. Any other character returns null, so no key is highlighted.
        /// </summary>
        private string GetKeyName(char c)
        {
            char upper = char.ToUpper(c);
            if (upper >= 'A' && upper <= 'Z') return $"Key_{upper}";
            if (c >= '0' && c <= '9') return $"Key_{c}";
            if (c == ';') return "Key_Semicolon";
            if (c == '\'') return "Key_Apostrophe";
            if (c == ',') return "Key_Comma";
            if (c == '.') return "Key_Period";
            if (c == '/') return "Key_Slash";
            if (c == '-') return "Key_Minus";
            if (c == '=') return "Key_Equals";
            if (c == '[') return "Key_LBracket";
            if (c == ']') return "Key_RBracket";
            if (c == '`') return "Key_Grave";
            return null;
        }

        /// <summary>
        /// Returns the finger name for a character of either case, or null when it has no entry.
        /// </summary>
        private string GetFingerForChar(char c)
        {
            char lower = char.ToLower(c);
            if (_fingerMap.ContainsKey(lower)) return _fingerMap[lower];
            return null;
        }

        /// <summary>
        /// Updates the clock and a live speed from correct characters only, at five characters per
        /// word. Example: 150 correct characters at 01:30 gives 30 words over 1.5 minutes, shown as
        /// 20 WPM.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            _elapsedTime = _elapsedTime.Add(TimeSpan.FromSeconds(1));
            TimerText.Text = _elapsedTime.ToString(@"mm\:ss");

            if (_elapsedTime.TotalSeconds > 0 && _typedText.Length > 0)
            {
                double minutes = _elapsedTime.TotalMinutes;
                int grossWords = _correctChars / 5;
                double currentWpm = minutes > 0 ? grossWords / minutes : 0;
                WPMText.Text = $"{currentWpm:F0} WPM";
            }
        }

        /// <summary>
        /// Handles every key by lesson state, in a fixed order. Enter is checked first (start,
        /// close the results, or pass a line break); then keys are ignored unless typing is active;
        /// then Backspace removes one character; and any other printable key is scored against the
        /// next target character.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter handling
            if (e.Key == Key.Enter)
            {
                // The first Enter only starts the lesson and is not scored.
                if (_isWaitingToStart)
                {
                    StartLesson();
                    e.Handled = true;
                    return;
                }
                else if (_isWaitingForContinue)
                {
                    // While the results overlay is up, Enter acts like the Continue button.
                    e.Handled = true;
                    DialogResult = true;
                    Close();
                    return;
                }
                else if (_isStarted && !_isLessonComplete)
                {
                    // During typing, Enter counts only when the cursor is on a newline, and then
                    // always matches. Enter anywhere else is ignored, is neither an error nor a
                    // keystroke, and is not marked handled.
                    if (_typedText.Length < _targetText.Length && _targetText[_typedText.Length] == '\n')
                    {
                        _typedText = _typedText + "\n";
                        _displayDirty = true;
                        e.Handled = true;
                        if (_typedText.Length >= _targetText.Length)
                        {
                            CompleteLesson();
                        }
                    }
                    return;
                }
            }

            // Before the start and after completion, non-Enter keys do nothing.
            if (!_isStarted || _isWaitingToStart) return;
            if (_isLessonComplete) return;

            // The text is already fully typed, as with an empty drill after Enter: the next key
            // finishes the lesson instead of being scored.
            if (_typedText.Length >= _targetText.Length)
            {
                CompleteLesson();
                return;
            }

            // Backspace at length zero falls through: GetCharFromKey yields '\0' for it, so
            // nothing happens.
            if (e.Key == Key.Back && _typedText.Length > 0)
            {
                _typedText = _typedText.Substring(0, _typedText.Length - 1);
                _displayDirty = true;
                e.Handled = true;
                return;
            }

            // '\0' marks keys with no printable character, such as arrows or modifiers. They are
            // neither counted nor appended.
            char typedChar = GetCharFromKey(e.Key);
            if (typedChar != '\0' && _typedText.Length < _targetText.Length)
            {
                // Only the single next position is compared, so a wrong key is still appended and
                // the cursor moves on past it.
                char expectedChar = _targetText[_typedText.Length];
                _totalKeystrokes++;

                if (typedChar == expectedChar)
                {
                    _correctChars++;
                    _soundService.PlayKeystroke(_settings, true);
                }
                else
                {
                    _errorChars++;
                    // Position is the index in the target text where the mismatch happened.
                    _errors.Add(new KeyError
                    {
                        Key = typedChar.ToString(),
                        Expected = expectedChar,
                        Actual = typedChar,
                        Position = _typedText.Length
                    });
                    _soundService.PlayKeystroke(_settings, false);
                }

                _typedText = _typedText + typedChar;
                _displayDirty = true;
                e.Handled = true;

                // Reaching the end through the last printable key completes the lesson right away.
                if (_typedText.Length >= _targetText.Length)
                {
                    CompleteLesson();
                }
            }
        }
        

        /// <summary>
        /// Turns a key plus the live Shift state into the character it types on a US-style layout.
        /// Caps Lock is not read, so letters are uppercase only while Shift is held. Keys not
        /// handled here return '\0'.
        /// </summary>
        private char GetCharFromKey(Key key)
        {
            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (key == Key.Space) return ' ';
            if (key == Key.OemSemicolon) return shift ? ':' : ';';
            if (key == Key.OemComma) return shift ? '<' : ',';
            if (key == Key.OemPeriod) return shift ? '>' : '.';
            if (key == Key.OemQuestion) return shift ? '?' : '/';
            if (key == Key.OemQuotes) return shift ? '"' : '\'';
            if (key == Key.OemMinus) return shift ? '_' : '-';
            if (key == Key.OemPlus) return shift ? '+' : '=';
            if (key == Key.OemPipe) return shift ? '|' : '\\';
            if (key == Key.OemOpenBrackets) return shift ? '{' : '[';
            if (key == Key.OemCloseBrackets) return shift ? '}' : ']';
            // Shifted digits index into the symbol string by digit: D1 gives index 1, '!'.
            // Unshifted digits add the offset to '0'.
            if (key >= Key.D0 && key <= Key.D9) return shift ? ")!@#$%^&*("[key - Key.D0] : (char)('0' + (key - Key.D0));

            // Letters are matched through the enum name, which is the single capital letter for
            // the A to Z keys.
            string keyStr = key.ToString();
            if (keyStr.Length == 1)
            {
                char c = keyStr[0];
                if (c >= 'A' && c <= 'Z')
                {
                    if (shift)
                        return c;
                    return char.ToLower(c);
                }
                if (c >= '0' && c <= '9') return c;
            }

            return '\0';
        }

        /// <summary>
        /// Switches from waiting to typing and starts the clock. _startTime is recorded, but the
        /// scores come from the tick-based _elapsedTime.
        /// </summary>
        private void StartLesson()
        {
            _isStarted = true;
            _isWaitingToStart = false;
            _startTime = DateTime.Now;
            _timer.Start();
            StatusText.Text = "Typing...";
            StatusText.Foreground = Brushes.LightGreen;
            InputBox.IsEnabled = true;
            InputBox.Focus();
        }

        /// <summary>
        /// Scores and stores the attempt, updates progress and stats, saves, and shows the results.
        /// The guard makes repeat calls harmless, since Enter, a printable key and the
        /// already-finished branch can all reach it.
        /// </summary>
        private void CompleteLesson()
        {
            if (_isLessonComplete) return;

            _isLessonComplete = true;
            _timer.Stop();
            _autosaveTimer.Stop();
            _isStarted = false;

            // Example: 240 correct and 10 wrong over 2:00 gives accuracy 96 %, gross (250/5)/2 =
            // 25 WPM and net 25 - 10/2 = 20 WPM. Under one full tick, minutes is zero and both
            // speeds are 0.
            int totalTyped = _correctChars + _errorChars;
            double accuracy = totalTyped > 0 ? ((double)_correctChars / totalTyped) * 100 : 0;
            if (accuracy > 100) accuracy = 100;

            double minutes = _elapsedTime.TotalMinutes;
            double grossWpm = minutes > 0 ? (totalTyped / 5.0) / minutes : 0;
            double netWpm = minutes > 0 ? Math.Max(0, grossWpm - (_errorChars / minutes)) : 0;

            // Without a level record, the pass thresholds fall back to 10 WPM and 80 % accuracy.
            var level = _dataService.GetLevel(_currentUser.CurrentLevel);
            var requiredWpm = level?.RequiredWpm ?? 10;
            var requiredAccuracy = level?.RequiredAccuracy ?? 80;

            // Save the attempt FIRST so DataService can access the full history
            var attempt = new Attempt
            {
                UserId = _currentUser.Id,
                DrillId = _currentDrill.Id,
                Wpm = netWpm,
                Accuracy = accuracy,
                CharactersTyped = _totalKeystrokes,
                Errors = _errorChars,
                ErrorsJson = _errors,
                TimeTaken = _elapsedTime,
                Passed = accuracy >= requiredAccuracy && netWpm >= requiredWpm
            };
            _dataService.AddAttempt(attempt);

            // Now that the attempt is logged, evaluate the user's history for level completion
            bool levelCompleted = false;
            if (attempt.Passed)
            {
                // XP and the level check apply only the first time a drill is passed; repeat
                // passes only store the attempt.
                if (!_currentUser.CompletedDrillIds.Contains(_currentDrill.Id))
                {
                    _currentUser.CompletedDrillIds.Add(_currentDrill.Id);
                    _currentUser.XP += 10;

                    levelCompleted = _dataService.IsLevelComplete(_currentUser, _currentUser.CurrentLevel);
                    
                    // The level is capped at 13, so a completed top level gives neither a level-up
                    // nor the 50 XP bonus.
                    if (levelCompleted && _currentUser.CurrentLevel < 13)
                    {
                        _currentUser.CurrentLevel++;
                        _currentUser.XP += 50; // Level completion bonus
                        _levelUnlocked = true;
                    }
                }
            }

            // Update weak keys
            UpdateWeakKeys();

            // Update stats
            if (_currentUser.Stats != null)
            {
                // Recalculate TotalLessons from actual attempt count to prevent drift
                var allAttempts = _dataService.GetUserAttempts(_currentUser.Id);
                // GetUserAttempts is queried after AddAttempt above, so these totals come from the
                // stored attempt history rather than from a running counter.
                _currentUser.Stats.TotalLessons = allAttempts.Count;

                if (netWpm > _currentUser.Stats.BestWpm)
                    _currentUser.Stats.BestWpm = netWpm;

                // Recalculate overall averages from attempt history
                if (allAttempts.Count > 0)
                {
                    double totalWpm = 0, totalAcc = 0;
                    foreach (var a in allAttempts)
                    {
                        totalWpm += a.Wpm;
                        totalAcc += a.Accuracy;
                    }
                    // Plain means over attempts, not weighted by length. Example: stored WPMs of
                    // 20, 30 and 40 give an OverallWpm of 30.
                    _currentUser.Stats.OverallWpm = totalWpm / allAttempts.Count;
                    _currentUser.Stats.OverallAccuracy = totalAcc / allAttempts.Count;
                }
            }

            // Updates and saves synchronously so the results reflect persisted data before the
            // overlay appears.
            _dataService.UpdateUser(_currentUser);
            _dataService.SaveData();

            if (attempt.Passed)
                _soundService.PlayComplete(_settings);

            ShowResultsOverlay(netWpm, grossWpm, accuracy, attempt, levelCompleted, requiredWpm, requiredAccuracy);
        }

        /// <summary>
        /// Adds one to the user's running count for each error, keyed by the expected character in
        /// lowercase, so 'E' and 'e' share a count. Example: errors expecting 'e', 'E' and 't' add
        /// 2 to "e" and 1 to "t". Spaces and line breaks are not counted.
        /// </summary>
        private void UpdateWeakKeys()
        {
            if (_currentUser.Stats == null) return;
            if (_currentUser.Stats.WeakKeys == null)
                _currentUser.Stats.WeakKeys = new Dictionary<string, int>();

            foreach (var error in _errors)
            {
                string key = char.ToLower(error.Expected).ToString();
                if (key == " " || key == "\n") continue;
                if (_currentUser.Stats.WeakKeys.ContainsKey(key))
                    _currentUser.Stats.WeakKeys[key]++;
                else
                    _currentUser.Stats.WeakKeys[key] = 1;
            }
        }

        /// <summary>
        /// Lists up to count keys with the highest stored error counts, or returns an empty string
        /// when there are none.
        /// </summary>
        private string GetTopWeakKeysSummary(int count = 3)
        {
            if (_currentUser.Stats?.WeakKeys == null || _currentUser.Stats.WeakKeys.Count == 0)
                return "";

            var topKeys = _currentUser.Stats.WeakKeys
                .OrderByDescending(kv => kv.Value)
                .Take(count)
                .Select(kv => $"'{kv.Key}'")
                .ToList();

            return topKeys.Count > 0 ? $"⚠️ Keys to watch: {string.Join(", ", topKeys)}" : "";
        }

        /// <summary>
        /// Fills the overlay from the scores and CompleteLesson's outcome, then enters the
        /// waiting-for-continue state that Window_KeyDown and ContinueButton_Click check.
        /// </summary>
        private void ShowResultsOverlay(double netWpm, double grossWpm, double accuracy, Attempt attempt, bool levelCompleted, int requiredWpm, int requiredAccuracy)
        {
            ResultsTitleText.Text = attempt.Passed ? "✅ Lesson Complete!" : "📚 Almost There";
            ResultsNetWpmText.Text = netWpm.ToString("F1");
            ResultsGrossWpmText.Text = grossWpm.ToString("F1");
            ResultsAccuracyText.Text = accuracy.ToString("F1") + "%";
            ResultsErrorsText.Text = _errorChars.ToString();
            ResultsWeakKeysText.Text = GetTopWeakKeysSummary();

            string message;
            if (attempt.Passed)
            {
                int xpEarned = 10;
                message = $"🎉 Great job! +{xpEarned} XP earned.";
                if (levelCompleted)
                {
                    // When a level was unlocked, CurrentLevel has already been incremented in
                    // CompleteLesson, so the completed level is one below it.
                    message += $"\n🏆 You completed Level {(_levelUnlocked ? _currentUser.CurrentLevel - 1 : _currentUser.CurrentLevel)}!";
                    if (_levelUnlocked)
                        message += $" 🔓 Level {_currentUser.CurrentLevel} unlocked! +50 XP bonus!";
                }
                // Auto-advance is requested only for passed attempts with a next drill available.
                if (_dataService.GetNextDrill(_currentUser) != null)
                {
                    message += "\n🔄 Auto-advancing to next drill...";
                    _shouldAutoAdvance = true;
                }
                else
                {
                    message += "\n✅ All drills complete in this level!";
                }
            }
            else
            {
                message = $"Keep practicing! This level needs {requiredAccuracy}% accuracy and {requiredWpm} WPM to pass.";
            }

            message += $"\n\nDrills completed: {_currentUser.CompletedDrillIds.Count}";
            ResultsMessageText.Text = message;

            ResultsOverlay.Visibility = Visibility.Visible;
            // From here on, Enter and Continue close the window with DialogResult true.
            _isWaitingForContinue = true;
            StatusText.Text = "Press Enter or click Continue...";
            StatusText.Foreground = Brushes.Gold;
        }

        /// <summary>
        /// Ignores clicks until the results are showing.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isWaitingForContinue) return;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Stops the clock while another window is active, so time away is not scored.
        /// Window_Activated restarts it under the same condition.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (_isStarted && !_isLessonComplete)
            {
                _timer.Stop();
                StatusText.Text = "⏸ Paused (window not focused)...";
                StatusText.Foreground = Brushes.Orange;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if (_isStarted && !_isLessonComplete)
            {
                _timer.Start();
                StatusText.Text = "Typing...";
                StatusText.Foreground = Brushes.LightGreen;
            }
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input handled via KeyDown
        }

        /// <summary>
        /// Marks every key as handled in the box's preview stage, so the box never edits its own
        /// text; progress lives only in _typedText.
        /// </summary>
        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Mid-lesson, asks first. On any exit the clock and autosave stop, the user is saved as it
        /// stands, and DialogResult false reports that no lesson was completed.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isStarted && !_isLessonComplete)
            {
                var result = MessageBox.Show(
                    "Are you sure you want to exit? Your progress will be lost.",
                    "Exit Lesson",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                    return;
            }

            _timer.Stop();
            _autosaveTimer?.Stop();
            if (_currentUser != null)
            {
                _dataService.UpdateUser(_currentUser);
                _dataService.SaveData();
            }
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The null check on KeyboardBorder lets this handler run while the named elements are not
        /// yet connected. UpdateKeyboardHighlight then re-colours the key for the current position.
        /// </summary>
        private void FingerGuideToggle_Checked(object sender, RoutedEventArgs e)
        {
            _showFingerGuide = true;
            if (KeyboardBorder != null)
                KeyboardBorder.Visibility = Visibility.Visible;
            UpdateKeyboardHighlight();
        }

        /// <summary>
        /// Hides the keyboard and clears every key to the idle style, because
        /// UpdateKeyboardHighlight returns early while the guide is off and would leave a key lit.
        /// </summary>
        private void FingerGuideToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            _showFingerGuide = false;
            if (KeyboardBorder != null)
                KeyboardBorder.Visibility = Visibility.Collapsed;
            foreach (var key in new[] { Key_Grave, Key_1, Key_2, Key_3, Key_4, Key_5, Key_6, Key_7,
                Key_8, Key_9, Key_0, Key_Minus, Key_Equals, Key_Tab, Key_Q, Key_W, Key_E, Key_R, Key_T,
                Key_Y, Key_U, Key_I, Key_O, Key_P, Key_LBracket, Key_RBracket, Key_Caps, Key_A, Key_S,
                Key_D, Key_F, Key_G, Key_H, Key_J, Key_K, Key_L, Key_Semicolon, Key_Apostrophe,
                Key_ShiftL, Key_Z, Key_X, Key_C, Key_V, Key_B, Key_N, Key_M, Key_Comma, Key_Period,
                Key_Slash, Key_ShiftR })
            {
                if (key != null)
                {
                    key.Background = new SolidColorBrush(Color.FromRgb(42, 42, 74));
                    key.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
                    key.FontWeight = FontWeights.Normal;
                }
            }
            StatusText.Text = "Typing...";
            StatusText.Foreground = Brushes.LightGreen;
        }
    }
}
