/// <summary>
/// Declares four boss speed values; Still is zero, so it is the default.
/// </summary>
public enum BossSpeedStates
{
    Still,
    Slow,
    Regular,
    Enrage
}
