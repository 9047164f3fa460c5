/*
 * Holds all application data in one in-memory AppData object and mirrors it to app_data.json in
 * the user's application data folder. On construction it loads that file. If there is no file, it
 * builds defaults (levels from LessonLibrary plus a fixed badge list) and writes them out. A file
 * with missing lists has them filled in and is saved back. The getters hand out the live lists and
 * objects, and each mutating method changes memory first and then rewrites the whole file. Drill
 * queries walk levels, then lessons, then drills, and the progress checks compare those drill ids
 * with a user's CompletedDrillIds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BribeRo.Models;

namespace BribeRo.Services
{
    public class DataService
    {
        private readonly string _dataPath;
        /// <summary>
        /// After the constructor returns, this object and all of its lists are non-null, either
        /// from defaults or from BackfillMissingData.
        /// </summary>
        private AppData _appData;
        /// <summary>
        /// Taken only inside SaveData, so two saves from different threads do not write the file at
        /// the same time. The in-memory lists are changed outside this lock.
        /// </summary>
        private readonly object _lock = new object();

        public DataService()
        {
            var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BribeRo");
            // CreateDirectory does nothing when the folder already exists, so no existence check
            // is needed first.
            Directory.CreateDirectory(appDataPath);
            _dataPath = Path.Combine(appDataPath, "app_data.json");
            // Must run in the constructor because every public method reads _appData without a
            // null check.
            LoadData();
        }

        private void LoadData()
        {
            if (File.Exists(_dataPath))
            {
                var json = File.ReadAllText(_dataPath);
                // Invalid JSON makes this throw, and the exception propagates out of the
                // constructor. A file containing only the literal null gives null here.
                _appData = JsonConvert.DeserializeObject<AppData>(json);

                // Backfill defaults in case an older data file lacks these lists
                if (_appData == null)
                {
                    _appData = CreateDefaultData();
                }
                else
                {
                    BackfillMissingData();
                }
            }
            else
            {
                _appData = CreateDefaultData();
                // Written straight away so the file exists on the next start, even if nothing else
                // is ever saved.
                SaveData();
            }
        }

        private void BackfillMissingData()
        {
            // Records whether any repair happened. The file is then rewritten at most once, and
            // not at all when nothing was missing.
            bool changed = false;

            if (_appData.Settings == null)
            {
                _appData.Settings = new AppSettings();
                changed = true;
            }

            if (_appData.Users == null)
            {
                _appData.Users = new List<User>();
                changed = true;
            }

            if (_appData.Classes == null)
            {
                _appData.Classes = new List<Class>();
                changed = true;
            }

            if (_appData.Levels == null)
            {
                _appData.Levels = new List<Level>();
                changed = true;
            }

            if (_appData.Attempts == null)
            {
                _appData.Attempts = new List<Attempt>();
                changed = true;
            }

            if (_appData.Badges == null)
            {
                _appData.Badges = new List<Badge>();
                changed = true;
            }

            if (_appData.LeaderboardEntries == null)
            {
                _appData.LeaderboardEntries = new List<LeaderboardEntry>();
                changed = true;
            }

            if (_appData.GameScores == null)
            {
                _appData.GameScores = new List<GameScore>();
                changed = true;
            }

            // Levels empty -> reload from library snapshot by re-creating base list
            if (_appData.Levels.Count == 0)
            {
                // CreateDefaultData builds a complete new AppData, including a fresh badge list,
                // but only its Levels are taken. Users, attempts and the stored badges stay as
                // loaded.
                _appData.Levels = CreateDefaultData().Levels;
                changed = true;
            }

            // Backfill new GameLevels dictionary on existing user records
            foreach (var u in _appData.Users)
            {
                // Users loaded from a file without GameLevels get an empty map. GetGameLevel then
                // returns 1 for every game type until SetGameLevel stores a value.
                if (u.GameLevels == null)
                {
                    u.GameLevels = new Dictionary<GameType, int>();
                    changed = true;
                }
            }

            if (changed)
            {
                SaveData();
            }
        }

        public void SaveData()
        {
            lock (_lock)
            {
                // The whole AppData is serialized each time, so every mutation costs a full
                // rewrite of the file.
                var json = JsonConvert.SerializeObject(_appData, Formatting.Indented);
                File.WriteAllText(_dataPath, json);
            }
        }

        private AppData CreateDefaultData()
        {
            // Used both for a first start and, in BackfillMissingData, only as a source of default
            // levels.
            return new AppData
            {
                Users = new List<User>(),
                Classes = new List<Class>(),
                Levels = GetDefaultLevels(),
                Attempts = new List<Attempt>(),
                Badges = GetDefaultBadges(),
                LeaderboardEntries = new List<LeaderboardEntry>(),
                Settings = new AppSettings(),
                GameScores = new List<GameScore>()
            };
        }

        private List<Level> GetDefaultLevels()
        {
            // Levels, lessons and drill ids all come from LessonLibrary. The progress methods
            // below therefore depend on the ids it assigns.
            var library = new LessonLibrary();
            return library.GetDefaultLevels();
        }

        private List<Badge> GetDefaultBadges()
        {
            return new List<Badge>
            {
                new Badge
                {
                    // Each Criteria pairs a BadgeType with a numeric Threshold. One type can
                    // appear at several thresholds, such as LessonsCompleted at 1, 10 and 50, and
                    // Wpm at 40 and 60.
                    Id = "badge_first_lesson",
                    Name = "First Steps",
                    Description = "Complete your first lesson",
                    Icon = "👣",
                    Level = BadgeLevel.Bronze,
                    Criteria = new BadgeCriteria { Type = BadgeType.LessonsCompleted, Threshold = 1, Description = "Complete 1 lesson" }
                },
                new Badge
                {
                    Id = "badge_speed_demon",
                    Name = "Speed Demon",
                    Description = "Reach 40+ WPM",
                    Icon = "⚡",
                    Level = BadgeLevel.Silver,
                    Criteria = new BadgeCriteria { Type = BadgeType.Wpm, Threshold = 40, Description = "Reach 40 WPM" }
                },
                new Badge
                {
                    Id = "badge_speed_master",
                    Name = "Speed Master",
                    Description = "Reach 60+ WPM",
                    Icon = "🚀",
                    Level = BadgeLevel.Gold,
                    Criteria = new BadgeCriteria { Type = BadgeType.Wpm, Threshold = 60, Description = "Reach 60 WPM" }
                },
                new Badge
                {
                    Id = "badge_accuracy_god",
                    Name = "Accuracy God",
                    Description = "Achieve 98% accuracy",
                    Icon = "🎯",
                    Level = BadgeLevel.Gold,
                    Criteria = new BadgeCriteria { Type = BadgeType.Accuracy, Threshold = 98, Description = "Reach 98% accuracy" }
                },
                new Badge
                {
                    Id = "badge_7_day_streak",
                    Name = "Hot Streak",
                    Description = "Practice for 7 days in a row",
                    Icon = "🔥",
                    Level = BadgeLevel.Silver,
                    Criteria = new BadgeCriteria { Type = BadgeType.Streak, Threshold = 7, Description = "7 day streak" }
                },
                new Badge
                {
                    Id = "badge_30_day_streak",
                    Name = "Typing Warrior",
                    Description = "Practice for 30 days in a row",
                    Icon = "⚔️",
                    Level = BadgeLevel.Platinum,
                    Criteria = new BadgeCriteria { Type = BadgeType.Streak, Threshold = 30, Description = "30 day streak" }
                },
                new Badge
                {
                    Id = "badge_perfect_lesson",
                    Name = "Perfectionist",
                    Description = "Complete a lesson with 100% accuracy",
                    Icon = "⭐",
                    Level = BadgeLevel.Gold,
                    Criteria = new BadgeCriteria { Type = BadgeType.PerfectLessons, Threshold = 1, Description = "1 perfect lesson" }
                },
                new Badge
                {
                    Id = "badge_10_lessons",
                    Name = "Dedicated Learner",
                    Description = "Complete 10 lessons",
                    Icon = "📚",
                    Level = BadgeLevel.Silver,
                    Criteria = new BadgeCriteria { Type = BadgeType.LessonsCompleted, Threshold = 10, Description = "Complete 10 lessons" }
                },
                new Badge
                {
                    Id = "badge_50_lessons",
                    Name = "Typing Expert",
                    Description = "Complete 50 lessons",
                    Icon = "🏆",
                    Level = BadgeLevel.Platinum,
                    Criteria = new BadgeCriteria { Type = BadgeType.LessonsCompleted, Threshold = 50, Description = "Complete 50 lessons" }
                }
            };
        }

        /// <summary>
        /// Returns the stored list itself. Adding to it changes the data in memory but writes
        /// nothing until SaveData runs.
        /// </summary>
        public List<User> GetAllUsers() => _appData.Users;

        /// <summary>
        /// Returns the first user with that Id, or null. AddUser does not check for duplicate ids.
        /// </summary>
        public User? GetUser(string userId) => _appData.Users.FirstOrDefault(u => u.Id == userId);

        /// <summary>
        /// Matching uses exact, case-sensitive string equality, and the first match wins.
        /// </summary>
        public User? GetUserByName(string name) => _appData.Users.FirstOrDefault(u => u.Name == name);

        public void AddUser(User user)
        {
            _appData.Users.Add(user);
            SaveData();
        }

        public void UpdateUser(User user)
        {
            // Matches by Id and replaces the whole stored object. An unknown Id changes nothing
            // and writes nothing.
            var index = _appData.Users.FindIndex(u => u.Id == user.Id);
            if (index >= 0)
            {
                _appData.Users[index] = user;
                SaveData();
            }
        }

        public void DeleteUser(string userId)
        {
            // Only the user record is removed; that user's attempts and game scores stay in the
            // data.
            var user = GetUser(userId);
            if (user != null)
            {
                _appData.Users.Remove(user);
                SaveData();
            }
        }

        /// <summary>
        /// Builds a new list with ToList. Adding to the result does not change the stored attempts.
        /// </summary>
        public List<Attempt> GetUserAttempts(string userId) => _appData.Attempts.Where(a => a.UserId == userId).ToList();

        public void AddAttempt(Attempt attempt)
        {
            _appData.Attempts.Add(attempt);
            SaveData();
        }

        public List<Class> GetAllClasses() => _appData.Classes;

        public Class? GetClass(string classId) => _appData.Classes.FirstOrDefault(c => c.Id == classId);

        public void AddClass(Class newClass)
        {
            _appData.Classes.Add(newClass);
            SaveData();
        }

        public List<Level> GetAllLevels() => _appData.Levels;

        public Level? GetLevel(int levelId) => _appData.Levels.FirstOrDefault(l => l.Id == levelId);
        /// <summary>
        /// Collects drills from every lesson of every level, in level order and then lesson order.
        /// Lessons whose Drills is null are skipped, but Lessons itself is iterated without a null
        /// check.
        /// </summary>
        public List<Drill> GetAllDrills()
        {
            var all = new List<Drill>();
            foreach (var lvl in _appData.Levels)
            {
                foreach (var lesson in lvl.Lessons)
                {
                    if (lesson.Drills != null)
                        all.AddRange(lesson.Drills);
                }
            }
            return all;
        }

        public List<Drill> GetDrillsForLevel(int levelId)
        {
            var result = new List<Drill>();
            // An unknown level id yields an empty list rather than null.
            var level = GetLevel(levelId);
            if (level != null)
            {
                foreach (var lesson in level.Lessons)
                {
                    if (lesson.Drills != null)
                        result.AddRange(lesson.Drills);
                }
            }
            return result;
        }

        /// <summary>
        /// Same walk as GetDrillsForLevel, keeping only the ids. The progress checks below only
        /// compare ids.
        /// </summary>
        public List<string> GetDrillIdsForLevel(int levelId)
        {
            var ids = new List<string>();
            var level = GetLevel(levelId);
            if (level != null)
            {
                foreach (var lesson in level.Lessons)
                {
                    if (lesson.Drills != null)
                    {
                        foreach (var d in lesson.Drills) ids.Add(d.Id);
                    }
                }
            }
            return ids;
        }

        public bool IsLevelComplete(User user, int levelId)
        {
            var drillIds = GetDrillIdsForLevel(levelId);
            // A level with no drills, including an unknown level id, counts as complete.
            if (drillIds.Count == 0) return true;
            foreach (var id in drillIds)
            {
                if (!user.CompletedDrillIds.Contains(id)) return false;
            }
            return true;
        }

        public Drill? GetNextDrill(User user)
        {
            // Only the user's CurrentLevel is searched. When all of its drills are done, this
            // returns null instead of moving on to the next level.
            var level = GetLevel(user.CurrentLevel);
            if (level == null) return null;

            var drills = GetDrillsForLevel(user.CurrentLevel);
            if (drills == null || drills.Count == 0) return null;

            // One drill at a time, in order — the first drill that's not yet completed.
            foreach (var drill in drills)
            {
                // Drills are returned in lesson order, so a drill completed out of order is
                // skipped and the earliest open one comes back.
                if (!user.CompletedDrillIds.Contains(drill.Id))
                    return drill;
            }
            return null;
        }

        public double GetLevelProgress(User user, int levelId)
        {
            var drillIds = GetDrillIdsForLevel(levelId);
            // Mirrors IsLevelComplete, where no drills counts as 100. For example, 3 of 4 drill
            // ids completed gives 3 / 4 * 100 = 75.
            if (drillIds.Count == 0) return 100;
            var completed = 0;
            foreach (var id in drillIds)
            {
                if (user.CompletedDrillIds.Contains(id)) completed++;
            }
            // The cast to double comes before the division. Integer division would give 0 for 3 /
            // 4.
            return (double)completed / drillIds.Count * 100;
        }

        public List<Badge> GetAllBadges() => _appData.Badges;

        public AppSettings GetSettings()
        {
            // Settings can be null, for example after UpdateSettings(null). It is replaced with
            // defaults and saved on the first read.
            if (_appData.Settings == null)
            {
                _appData.Settings = new AppSettings();
                SaveData();
            }
            return _appData.Settings;
        }

        public void UpdateSettings(AppSettings settings)
        {
            _appData.Settings = settings;
            SaveData();
        }

        // Game score functions
        public void AddGameScore(GameScore score)
        {
            _appData.GameScores.Add(score);
            SaveData();
        }

        /// <summary>
        /// OrderByDescending is a stable sort, so equal scores keep their insertion order. A count
        /// of 0 or less gives an empty list.
        /// </summary>
        public List<GameScore> GetTopScores(GameType gameType, int count = 10)
        {
            return _appData.GameScores
                .Where(s => s.GameType == gameType)
                .OrderByDescending(s => s.Score)
                .Take(count)
                .ToList();
        }

        /// <summary>
        /// Returns null when the user has no score for that game type.
        /// </summary>
        public GameScore? GetUserBestScore(string userId, GameType gameType)
        {
            return _appData.GameScores
                .Where(s => s.UserId == userId && s.GameType == gameType)
                .OrderByDescending(s => s.Score)
                .FirstOrDefault();
        }

        public int GetGameLevel(User user, GameType gameType)
        {
            // Users with no map, or no entry for this game type, start at level 1.
            if (user.GameLevels != null && user.GameLevels.TryGetValue(gameType, out var lvl))
                return lvl;
            return 1;
        }

        public void SetGameLevel(User user, GameType gameType, int level)
        {
            if (user.GameLevels == null)
                user.GameLevels = new Dictionary<GameType, int>();
            // Stored on the User object passed in and then saved through UpdateUser. UpdateUser
            // only writes when a stored user has the same Id.
            user.GameLevels[gameType] = level;
            UpdateUser(user);
        }

        /// <summary>
        /// Exposes the live object, so changes made through it are written only by a later
        /// SaveData.
        /// </summary>
        public AppData GetAppData() => _appData;
    }

    /// <summary>
    /// Root object of the JSON file. Any property can be null in a stored file, which
    /// BackfillMissingData repairs on load.
    /// </summary>
    public class AppData
    {
        public List<User> Users { get; set; }
        public List<Class> Classes { get; set; }
        public List<Level> Levels { get; set; }
        public List<Attempt> Attempts { get; set; }
        public List<Badge> Badges { get; set; }
        public List<LeaderboardEntry> LeaderboardEntries { get; set; }
        public AppSettings Settings { get; set; }
        public List<GameScore> GameScores { get; set; }
    }
}
