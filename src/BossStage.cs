/// <summary>
/// Declares seven boss stage values, running from Introer at zero to Deader at six.
/// </summary>
public enum BossStage
{
    Introer,
    Shooter,
    SweeperConstruct,
    Sweeper,
    FlamerConstruct,
    Flamer,
    Deader
}
