/*
 * Holds the game's achievement and leaderboard identifiers as public string constants on one
 * static class, so no instance or setup is needed before use. Because each member is const, its
 * value is copied into calling code at compile time, and changing one means rebuilding every
 * assembly that reads it.
 */
namespace GooglePlayGames
{
    /// <summary>
    /// This class defines the identifiers for all the resources you created
    /// in the Developer Console as part of enabling game services in your game.
    /// </summary>
    public static class Resources
    {
        // Achievements
        public const string achievement_stars_i = "ACHIEVEMENT_STARS_I_ID";
        /// <summary>
        /// Tiered achievement families use the suffixes i, ii and iii, and the tiers of one family
        /// are scattered through the class rather than kept together; red jellies, for example, has
        /// iii here, ii a few lines down and i near the end.
        /// </summary>
        public const string achievement_red_jellies_iii = "ACHIEVEMENT_RED_JELLIES_III_ID";
        public const string achievement_facebook_login = "ACHIEVEMENT_FACEBOOK_LOGIN_ID";
        public const string achievement_item_spoon_iii = "ACHIEVEMENT_ITEM_SPOON_III_ID";
        public const string achievement_red_jellies_ii = "ACHIEVEMENT_RED_JELLIES_II_ID";
        public const string achievement_stars_ii = "ACHIEVEMENT_STARS_II_ID";
        /// <summary>
        /// Stage achievements stage1 to stage9 are declared here and stage10 to stage17 follow
        /// after the leaderboard entries, so together they cover 17 consecutive stage numbers.
        /// </summary>
        public const string achievement_stage1 = "ACHIEVEMENT_STAGE1_ID";
        public const string achievement_stage2 = "ACHIEVEMENT_STAGE2_ID";
        public const string achievement_stage3 = "ACHIEVEMENT_STAGE3_ID";
        public const string achievement_stage4 = "ACHIEVEMENT_STAGE4_ID";
        public const string achievement_stage5 = "ACHIEVEMENT_STAGE5_ID";
        public const string achievement_stage6 = "ACHIEVEMENT_STAGE6_ID";
        public const string achievement_stage7 = "ACHIEVEMENT_STAGE7_ID";
        public const string achievement_stage8 = "ACHIEVEMENT_STAGE8_ID";
        public const string achievement_stage9 = "ACHIEVEMENT_STAGE9_ID";
        public const string achievement_stars_iii = "ACHIEVEMENT_STARS_III_ID";

        // Leaderboards
        public const string leaderboard_stars = "LEADERBOARD_STARS_ID";
        public const string leaderboard_level = "LEADERBOARD_LEVEL_ID";
        /// <summary>
        /// Achievement identifiers resume here after the two leaderboard entries; the section
        /// headings carry no meaning at runtime, so callers find a value only by its constant name.
        /// </summary>
        public const string achievement_item_spoon_ii = "ACHIEVEMENT_ITEM_SPOON_II_ID";
        public const string achievement_crocodile_i = "ACHIEVEMENT_CROCODILE_I_ID";
        public const string achievement_crocodile_iii = "ACHIEVEMENT_CROCODILE_III_ID";
        public const string achievement_stage10 = "ACHIEVEMENT_STAGE10_ID";
        public const string achievement_stage11 = "ACHIEVEMENT_STAGE11_ID";
        public const string achievement_stage12 = "ACHIEVEMENT_STAGE12_ID";
        public const string achievement_stage13 = "ACHIEVEMENT_STAGE13_ID";
        public const string achievement_stage14 = "ACHIEVEMENT_STAGE14_ID";
        public const string achievement_stage15 = "ACHIEVEMENT_STAGE15_ID";
        public const string achievement_stage16 = "ACHIEVEMENT_STAGE16_ID";
        public const string achievement_stage17 = "ACHIEVEMENT_STAGE17_ID";
        public const string achievement_red_jellies_i = "ACHIEVEMENT_RED_JELLIES_I_ID";
        public const string achievement_item_spoon_i = "ACHIEVEMENT_ITEM_SPOON_I_ID";
        public const string achievement_crocodile_ii = "ACHIEVEMENT_CROCODILE_II_ID";
    }
}
