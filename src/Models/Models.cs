/*
 * Plain data classes for the app: user settings with defaults filled in, a single-key typing
 * error, one recorded typing attempt, and the rule for earning a badge. Settings defaults cover
 * theme, sound, keyboard sound type, font size, keyboard visibility, autosave interval, and the
 * server and update base URLs.
 */
using System;
using System.Collections.Generic;

namespace BribeRo.Models
{
    public class AppSettings
    {
        public Theme Theme { get; set; } = Theme.Light;
        public bool SoundEnabled { get; set; } = true;
        public KeyboardSoundType KeyboardSounds { get; set; } = KeyboardSoundType.Mechanical;
        public int FontSize { get; set; } = 16;
        public bool ShowKeyboard { get; set; } = true;
        public int AutosaveInterval { get; set; } = 5;
        public string ServerBaseUrl { get; set; } = "http://203.0.113.10:5000";
        public string UpdateBaseUrl { get; set; } = "https://updates.example/download";
    }

    public class KeyError
    {
        public string Key { get; set; }
        /// <summary>
        /// The character the drill wanted at this spot, next to the character actually typed.
        /// </summary>
        public char Expected { get; set; }
        public char Actual { get; set; }
        public int Position { get; set; }
    }

    public class Attempt
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string DrillId { get; set; }
        public DateTime Timestamp { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public int CharactersTyped { get; set; }
        public int Errors { get; set; }
        public List<KeyError> ErrorsJson { get; set; }
        public TimeSpan TimeTaken { get; set; }
        public bool Passed { get; set; }

        /// <summary>
        /// Each new attempt gets its own GUID string as its Id and a local-time timestamp. Its
        /// error list starts empty, so callers can add errors without a null check.
        /// </summary>
        public Attempt()
        {
            Id = Guid.NewGuid().ToString();
            Timestamp = DateTime.Now;
            ErrorsJson = new List<KeyError>();
        }
    }

    public class BadgeCriteria
    {
        public BadgeType Type { get; set; }
        public double Threshold { get; set; }
        public string Description { get; set; } = string.Empty;
    }
}
