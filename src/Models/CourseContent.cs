/*
 * Models course content: each level has an order, a name, WPM and accuracy thresholds and its
 * lessons, and each lesson has drills; the enums name content kinds and game modes.
 */
using System.Collections.Generic;

namespace BribeRo.Models
{
    public enum ContentType
    {
        Drill,
        Test,
        Game
    }

    public enum GameType
    {
        FallingWords,
        TimeAttack,
        WordRace,
        BossBattle
    }

    public class Level
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public int RequiredWpm { get; set; }
        public int RequiredAccuracy { get; set; }
        /// <summary>
        /// The list starts empty rather than null, so callers can add to it or loop over it at
        /// once.
        /// </summary>
        public List<Lesson> Lessons { get; set; } = new List<Lesson>();
    }

    public class Lesson
    {
        public string Id { get; set; }
        public List<Drill> Drills { get; set; } = new List<Drill>();
    }
}
