/// <summary>
/// Holds seven achievement id strings as compile-time constants, so callers share one spelling of
/// each id.
/// </summary>
public static class GPGSIds
{
    public const string achievement_hunter__uk = "ach_hunter_uk";
    public const string achievement_hunter__usa = "ach_hunter_usa";
    public const string achievement_hunter__ussr = "ach_hunter_ussr";
    public const string achievement_hunter__germany = "ach_hunter_germany";
    public const string achievement_first_kill = "ach_first_kill";
    public const string achievement_first_upgrade = "ach_first_upgrade";
    public const string achievement_veteran = "ach_veteran";
}
