/*
 * Records the outcome of one game a user played, and a user's ranked speed within a Period. Only
 * GameScore has a constructor, which assigns a GUID id and stamps the local creation time.
 */
using System;

namespace BribeRo.Models
{
    public class GameScore
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public GameType GameType { get; set; }
        public int Score { get; set; }
        public double Wpm { get; set; }
        public double Accuracy { get; set; }
        public bool Won { get; set; }
        public DateTime Date { get; set; }

        public GameScore()
        {
            Id = Guid.NewGuid().ToString();
            Date = DateTime.Now;
        }
    }

    public class LeaderboardEntry
    {
        public string UserId { get; set; }
        public Period Period { get; set; }
        public double Wpm { get; set; }
        public int Rank { get; set; }
    }
}
