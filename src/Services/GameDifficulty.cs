/*
 * Maps a game level to tuning values for four games using linear formulas, some of them clamped
 * with Math.Max or Math.Min. No state is kept, and nothing here limits the level to MaxLevel.
 */
namespace BribeRo.Services
{
    public static class GameDifficulty
    {
        public const int MaxLevel = 10;

        /// <summary>
        /// Level 1 gives 1780 ms and level 10 gives 700 ms. The 650 ms floor only takes over from
        /// level 11 upward.
        /// </summary>
        public static double FallingWordsSpawnIntervalMs(int level) => System.Math.Max(650, 1900 - level * 120);
        public static double FallingWordsBaseSpeed(int level) => 50 + level * 9;
        public static double FallingWordsHardWordChance(int level) => System.Math.Min(0.65, 0.10 + level * 0.05);
        public static int FallingWordsSessionSeconds(int level) => 30 + level * 4;

        public static double TimeAttackHardWordChance(int level) => System.Math.Min(0.6, 0.05 + level * 0.05);
        public static int TimeAttackPassThreshold(int level) => 8 + level * 3;

        public static double WordRaceBotWpm(int level) => 18 + level * 3;

        public static int BossMaxHp(int level) => 70 + level * 18;
        public static int BossAttackDamage(int level) => 5 + level;
        public static double BossAttackIntervalMs(int level) => System.Math.Max(2000, 5000 - level * 260);
        public static double BossHardWordChance(int level) => System.Math.Min(0.7, 0.15 + level * 0.05);
    }
}
