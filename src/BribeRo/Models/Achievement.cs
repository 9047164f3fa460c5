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
}
