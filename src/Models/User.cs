/*
 * Holds a typist's profile, progress and aggregate statistics, plus earned badges and per-day
 * progress entries. The User and UserStats constructors set a usable start state: a new GUID id,
 * level 1, zero XP, the local join time, and empty collections that callers can add to without
 * null checks. UserStats nests inside User, and DailyProgress items fill its weekly list.
 */
using System;
using System.Collections.Generic;

namespace BribeRo.Models
{
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int XP { get; set; }
        public int CurrentLevel { get; set; }
        public DateTime JoinedDate { get; set; }
        public UserStats Stats { get; set; }
        public List<string> CompletedDrillIds { get; set; }
        public int CurrentDrillIndex { get; set; }
        public bool HasSeenFingerGuide { get; set; }

        /// <summary>
        /// Starts empty, so a game type with no entry has no stored level and lookups need
        /// TryGetValue or a default.
        /// </summary>
        public Dictionary<GameType, int> GameLevels { get; set; }

        public User()
        {
            Id = Guid.NewGuid().ToString();
            CurrentLevel = 1;
            XP = 0;
            JoinedDate = DateTime.Now;
            Stats = new UserStats();
            CompletedDrillIds = new List<string>();
            CurrentDrillIndex = 0;
            HasSeenFingerGuide = false;
            GameLevels = new Dictionary<GameType, int>();
        }
    }

    public class UserBadge
    {
        public string BadgeId { get; set; }
        public string UserId { get; set; }
        public DateTime EarnedAt { get; set; }
        
        /// <summary>
        /// Only EarnedAt is set here, so BadgeId and UserId stay null until assigned.
        /// </summary>
        public UserBadge()
        {
            EarnedAt = DateTime.Now;
        }
    }

    public class UserStats
    {
        public double OverallWpm { get; set; }
        public double OverallAccuracy { get; set; }
        public int TotalLessons { get; set; }
        public double BestWpm { get; set; }
        public string TotalTimeTyped { get; set; }
        public Dictionary<string, int> WeakKeys { get; set; }
        public List<DailyProgress> WeeklyProgress { get; set; }

        public UserStats()
        {
            OverallWpm = 0;
            OverallAccuracy = 0;
            TotalLessons = 0;
            BestWpm = 0;
            // Time typed is stored as text in hh:mm:ss form, starting at 00:00:00, not as a
            // TimeSpan.
            TotalTimeTyped = "00:00:00";
            WeakKeys = new Dictionary<string, int>();
            WeeklyProgress = new List<DailyProgress>();
        }
    }

    public class DailyProgress
    {
        public string Date { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public int MinutesPracticed { get; set; }
    }
}
