/*
 * Checks the default course from LessonLibrary. It must have 13 levels with Ids and Order both
 * running 1 to 13, level 1 must require 10 WPM and 80 accuracy, and neither threshold may drop
 * from one level to the next. It also checks that every level has at least two drills and that
 * drill ids are unique across the whole course. Each drill's LessonId must match its lesson, and
 * its text may use only the characters allowed by the pattern.
 */
using System.Collections.Generic;
using System.Linq;
using BribeRo.Services;
using Xunit;

namespace BribeRo.Tests
{
    public class LessonLibraryTests
    {
        [Fact]
        public void TheCourseHasThirteenLevelsOfTypeableDrills()
        {
            var levels = new LessonLibrary().GetDefaultLevels();

            Assert.Equal(Enumerable.Range(1, 13), levels.Select(l => l.Id));
            Assert.Equal(Enumerable.Range(1, 13), levels.Select(l => l.Order));
            Assert.Equal(10, levels[0].RequiredWpm);
            Assert.Equal(80, levels[0].RequiredAccuracy);
            for (int i = 1; i < levels.Count; i++)
            {
                Assert.True(levels[i].RequiredWpm >= levels[i - 1].RequiredWpm);
                Assert.True(levels[i].RequiredAccuracy >= levels[i - 1].RequiredAccuracy);
            }

            // One set covers every level, so a drill id reused in another level also fails.
            var drillIds = new HashSet<string>();
            foreach (var level in levels)
            {
                var drills = level.Lessons.SelectMany(lesson => lesson.Drills.Select(d => (lesson, d))).ToList();
                Assert.True(drills.Count >= 2, $"level {level.Id} has too few drills");
                foreach (var (lesson, drill) in drills)
                {
                    Assert.True(drillIds.Add(drill.Id), $"drill id {drill.Id} is used twice");
                    Assert.Equal(lesson.Id, drill.LessonId);
                    Assert.Matches(@"^[a-zA-Z0-9 ;,./'\-=\[\]\\\n]+$", drill.TextContent);
                }
            }
            // At least one drill must contain a line break, which the pattern above permits.
            Assert.Contains(levels.SelectMany(l => l.Lessons).SelectMany(l => l.Drills), d => d.TextContent.Contains('\n'));
        }
    }
}
