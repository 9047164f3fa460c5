/*
 * Checks the DataService jobs that the app's windows perform. Each test opens a new DataService
 * for the "next window", so its assertions test what the first instance saved, not only what it
 * holds in memory. TempProfile gives every test an empty profile folder, so each fresh DataService
 * starts with no users, no scores and no settings file. GameWordBank is checked as a static word
 * source next to the saved game levels.
 */
using System.IO;
using System.Linq;
using BribeRo.Models;
using BribeRo.Services;
using Xunit;

namespace BribeRo.Tests
{
    /// <summary>One test a job, through DataService as the windows call it.</summary>
    public class JobTests : TempProfile
    {
        /// <summary>
        /// Registers the user through AddUser and returns the same object, so the test can read the
        /// Id it was given.
        /// </summary>
        private static User AddUser(DataService data, string name)
        {
            var user = new User { Name = name };
            data.AddUser(user);
            return user;
        }

        [Fact]
        public void LogIn_ANewNameIsCreatedAndTheNextWindowFindsIt()
        {
            var login = new DataService();
            // The profile starts empty, so the name is unknown until it is added.
            Assert.Null(login.GetUserByName("Ada"));
            var user = AddUser(login, "Ada");

            // A second instance has to find the user by name and by Id, which proves the first
            // instance persisted it.
            var menu = new DataService();
            Assert.Equal(user.Id, menu.GetUserByName("Ada").Id);
            Assert.Equal("Ada", menu.GetUser(user.Id).Name);
        }

        [Fact]
        public void Guest_PlaysWithoutBeingSaved()
        {
            var data = new DataService();
            var guest = new User { Name = "Guest" };
            guest.XP += 10;
            // The guest is never passed to AddUser, so neither UpdateUser nor SetGameLevel may add
            // it to the saved users.
            data.UpdateUser(guest);
            data.SetGameLevel(guest, GameType.WordRace, 3);

            // The level is still readable from the unsaved guest object itself.
            Assert.Equal(3, data.GetGameLevel(guest, GameType.WordRace));
            Assert.Empty(new DataService().GetAllUsers());
        }

        [Fact]
        public void TypingLesson_APassedDrillIsSavedForTheDashboard()
        {
            var lesson = new DataService();
            var user = AddUser(lesson, "Ada");
            var drill = lesson.GetNextDrill(user);
            lesson.AddAttempt(new Attempt { UserId = user.Id, DrillId = drill.Id, Wpm = 20, Accuracy = 95, Passed = true });
            // This attempt belongs to a user id that was never added, so Assert.Single below
            // checks that GetUserAttempts filters by user id.
            lesson.AddAttempt(new Attempt { UserId = new User().Id, DrillId = drill.Id });
            user.CompletedDrillIds.Add(drill.Id);
            user.XP += 10;
            // The completed drill and the XP are saved only through this call. The dashboard
            // expects to see both.
            lesson.UpdateUser(user);

            var dashboard = new DataService();
            var reloaded = dashboard.GetUser(user.Id);
            Assert.Equal(10, reloaded.XP);
            Assert.Single(dashboard.GetUserAttempts(user.Id));
            // The passed drill is finished, so the next drill must be a different one.
            Assert.NotEqual(drill.Id, dashboard.GetNextDrill(reloaded).Id);
        }

        [Fact]
        public void LessonCourse_FinishingLevelOneLeadsToLevelTwo()
        {
            var data = new DataService();
            var user = AddUser(data, "Ada");
            var levelOne = data.GetDrillsForLevel(1);
            // A newly added user is on level 1 and gets that level's first drill.
            Assert.Equal(levelOne[0].Id, data.GetNextDrill(user).Id);

            user.CompletedDrillIds.Add(levelOne[0].Id);
            Assert.Equal(levelOne[1].Id, data.GetNextDrill(user).Id);
            Assert.False(data.IsLevelComplete(user, 1));

            // Skip(1) avoids adding the first drill twice, since it is already in the list.
            user.CompletedDrillIds.AddRange(levelOne.Skip(1).Select(d => d.Id));
            Assert.True(data.IsLevelComplete(user, 1));
            Assert.Equal(100, data.GetLevelProgress(user, 1));
            // With every drill of level 1 done, GetNextDrill returns null rather than moving on by
            // itself. The caller has to raise CurrentLevel, as the next line does.
            Assert.Null(data.GetNextDrill(user));

            user.CurrentLevel = 2;
            Assert.Equal(data.GetDrillsForLevel(2)[0].Id, data.GetNextDrill(user).Id);
        }

        [Fact]
        public void Games_AnUnlockedLevelIsKeptAndWordsComeAsAsked()
        {
            var data = new DataService();
            var user = AddUser(data, "Ada");
            // A game never played reports level 1.
            Assert.Equal(1, data.GetGameLevel(user, GameType.TimeAttack));
            data.SetGameLevel(user, GameType.TimeAttack, 2);

            var next = new DataService();
            var reloaded = next.GetUser(user.Id);
            Assert.Equal(2, next.GetGameLevel(reloaded, GameType.TimeAttack));
            // Only TimeAttack was changed. BossBattle still reports the default of 1 after the
            // reload.
            Assert.Equal(1, next.GetGameLevel(reloaded, GameType.BossBattle));

            var words = GameWordBank.RandomWords(20, hard: false);
            Assert.Equal(20, words.Count);
            // Easy words must be lowercase letters only. A hard word must be at least 8 characters
            // long.
            Assert.All(words, w => Assert.Matches("^[a-z]+$", w));
            Assert.True(GameWordBank.RandomWord(true).Length >= 8);
        }

        [Fact]
        public void Leaderboard_TopScoresAreOneGamesHighestFirst()
        {
            var data = new DataService();
            var user = AddUser(data, "Ada");
            // The scores go in out of order (30, 90, 60), so getting back 90, 60 shows that
            // GetTopScores sorts them and applies the count of 2.
            foreach (var score in new[] { 30, 90, 60 })
            {
                data.AddGameScore(new GameScore { UserId = user.Id, GameType = GameType.FallingWords, Score = score });
            }
            // This score is higher than all the others but belongs to another game, so it must not
            // appear in the FallingWords top scores.
            data.AddGameScore(new GameScore { UserId = user.Id, GameType = GameType.WordRace, Score = 500 });

            var top = new DataService().GetTopScores(GameType.FallingWords, 2);
            Assert.Equal(new[] { 90, 60 }, top.Select(s => s.Score));
            Assert.All(top, s => Assert.Equal(GameType.FallingWords, s.GameType));
        }

        [Fact]
        public void Settings_AreKeptForTheNextWindow()
        {
            var data = new DataService();
            var settings = data.GetSettings();
            settings.SoundEnabled = false;
            settings.KeyboardSounds = KeyboardSoundType.Typewriter;
            settings.FontSize = 24;
            data.UpdateSettings(settings);

            var reloaded = new DataService().GetSettings();
            Assert.False(reloaded.SoundEnabled);
            Assert.Equal(KeyboardSoundType.Typewriter, reloaded.KeyboardSounds);
            Assert.Equal(24, reloaded.FontSize);
        }

        [Fact]
        public void Data_AnOlderFileWithoutSettingsOrLevelsIsBackfilledOnLoad()
        {
            string folder = Path.Combine(ProfileFolder, "BribeRo");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "app_data.json");
            // This is an older file with no Settings key and an empty Levels list, written where
            // DataService loads from.
            File.WriteAllText(file, "{ \"Users\": [ { \"Id\": \"u1\", \"Name\": \"Ada\", \"CurrentLevel\": 3 } ], \"Levels\": [] }");

            var data = new DataService();
            Assert.NotNull(data.GetSettings());
            // The load fills in settings and the 13 default levels, and it keeps the user's saved
            // CurrentLevel of 3.
            Assert.Equal(13, data.GetAllLevels().Count);
            Assert.Equal(3, data.GetUser("u1").CurrentLevel);
            // A second load still finds 13 levels, and the file now contains Settings, which shows
            // the filled-in data was written back.
            Assert.Equal(13, new DataService().GetAllLevels().Count);
            Assert.Contains("\"Settings\"", File.ReadAllText(file));
        }
    }
}
