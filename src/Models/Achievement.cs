/*
 * Defines four badge tiers, the measures a badge can track, and a Badge that pairs a name,
 * description and icon with a tier and its criteria.
 */
namespace BribeRo.Models
{
    public enum BadgeLevel
    {
        Bronze,
        Silver,
        Gold,
        Platinum
    }

    public enum BadgeType
    {
        Wpm,
        Accuracy,
        Streak,
        LessonsCompleted,
        PerfectLessons,
        SpeedDemon,
        Consistency
    }

    public class Badge
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public BadgeLevel Level { get; set; }
        public BadgeCriteria Criteria { get; set; }
    }
}
