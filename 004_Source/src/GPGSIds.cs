/// <summary>
/// Groups achievement and leaderboard identifier strings as named constants, so callers refer to
/// them by name instead of repeating literals. Because they are const, each value is copied into
/// every assembly that uses it at compile time, so changing one means rebuilding those callers.
/// </summary>
public static class GPGSIds {
    public const string achievement_1st_achievement = "YOUR_ACHIEVEMENT_1ST_ID";
    public const string achievement_4th_achievement = "YOUR_ACHIEVEMENT_4TH_ID";
    public const string achievement_5th_achievement = "YOUR_ACHIEVEMENT_5TH_ID";
    public const string leaderboard_domination_top_scores = "YOUR_LEADERBOARD_DOMINATION_ID";
    public const string achievement_3rd_achievement = "YOUR_ACHIEVEMENT_3RD_ID";
    public const string achievement_2nd_achievement = "YOUR_ACHIEVEMENT_2ND_ID";
    public const string leaderboard_team_deathmatch_top_scores = "YOUR_LEADERBOARD_TEAM_DEATHMATCH_ID";
    public const string leaderboard_deathmatch_top_scores = "YOUR_LEADERBOARD_DEATHMATCH_ID";
    public const string leaderboard_capture_the_flag_top_scores = "YOUR_LEADERBOARD_CAPTURE_THE_FLAG_ID";
}
