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
}
