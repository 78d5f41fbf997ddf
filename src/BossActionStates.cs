/// <summary>
/// Declares four boss action values; None is zero, so it is the default.
/// </summary>
public enum BossActionStates
{
    None,
    Shoot,
    Sweep,
    Flames
}
