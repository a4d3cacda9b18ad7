/*
 * Declares string constants naming achievements for stages 1 through 17 and two leaderboards, one
 * for level and one for stars. The class holds no state and no methods; it only supplies fixed
 * values for other code to read.
 */
using UnityEngine;

namespace com.river {
	/// <summary>
	/// Because these are const, each value is copied into the reading code when it compiles, so a
	/// changed value needs that code rebuilt too.
	/// </summary>
	public static class jellyjellycrush2 {
		public const string achievement_stage3 = "ACHIEVEMENT_STAGE3_ID";
		public const string achievement_stage4 = "ACHIEVEMENT_STAGE4_ID";
		public const string achievement_stage5 = "ACHIEVEMENT_STAGE5_ID";
		public const string achievement_stage6 = "ACHIEVEMENT_STAGE6_ID";
		public const string achievement_stage7 = "ACHIEVEMENT_STAGE7_ID";
		public const string achievement_stage8 = "ACHIEVEMENT_STAGE8_ID";
		public const string achievement_stage9 = "ACHIEVEMENT_STAGE9_ID";
		public const string leaderboard_level = "LEADERBOARD_LEVEL_ID";
		
		public const string achievement_stage10 = "ACHIEVEMENT_STAGE10_ID";
		public const string achievement_stage11 = "ACHIEVEMENT_STAGE11_ID";
		public const string achievement_stage12 = "ACHIEVEMENT_STAGE12_ID";
		public const string achievement_stage13 = "ACHIEVEMENT_STAGE13_ID";
		public const string achievement_stage14 = "ACHIEVEMENT_STAGE14_ID";
		public const string achievement_stage15 = "ACHIEVEMENT_STAGE15_ID";
		public const string achievement_stage16 = "ACHIEVEMENT_STAGE16_ID";
		public const string achievement_stage17 = "ACHIEVEMENT_STAGE17_ID";
		
		
		
		
		
		
		public const string leaderboard_stars = "LEADERBOARD_STARS_ID";
		
		/// <summary>
		/// Stages 1 and 2 come last rather than first, so find entries by name, not by their place
		/// in the list.
		/// </summary>
		public const string achievement_stage1 = "ACHIEVEMENT_STAGE1_ID";
		public const string achievement_stage2 = "ACHIEVEMENT_STAGE2_ID";
	}
}
