/// <summary>
/// Kill and death counts for one unit, held as a plain value type.
/// </summary>
public struct UnitStatistics
{
    public int kill;
    public int death;
}
