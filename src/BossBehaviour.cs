/*
 * Runs the boss as three linked state machines: stage (which parts are live and which behaviour
 * runs), speed (still, slow, regular, enrage) and action (none, shoot, sweep, flames). The speed
 * and action setters reset their timer, do exit work, raise their EventManager event while the old
 * value is still stored, store the new value, then do entry work. The stage setter does its entry
 * work first, then raises its event and stores. While GM reports play, Update measures the
 * distance to the last player, advances the timers and lets the current stage's Process method
 * change speed and action by distance or random rolls. Parts register through AddPart and report
 * health through AddPartHealth.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossBehaviour : MonoBehaviour
{
    /// <summary>
    /// At or past ForcedEnrageDistance, a Regular boss enrages without any roll.
    /// </summary>
    [Header("All Stages")]
    public float ForcedEnrageDistance = 200f;
    public float HitSlowTime = 0.2f;
    public float ConstructionDuration = 4f;
    public float SweepDuration = 3f;
    [HideInInspector]
    public bool SweepArmLActive;
    [HideInInspector]
    public bool SweepArmRActive;

    [Header("Shooter Stage")]
    public float StartEnrageDistance_Shooter = 70f;
    public float StopEnrageDistance_Shooter = 30f;
    /// <summary>
    /// Chances are per second: each frame compares a 0-1 roll with chance × deltaTime. So 0.25
    /// gives about 0.004 per frame at 60 fps, or one success on average every 4 seconds.
    /// </summary>
    [Range(0, 1)] public float EnrageChance_Shooter = 0.25f;
    [Range(0, 1)] public float ShootingChance_Shooter = 0.25f;
    public float ShootingDuration_Shooter = 5f;

    [Header("Sweeper Stage")]
    public float StartEnrageDistance_Sweeper = 50f;
    public float StopEnrageDistance_Sweeper = 20f;
    [Range(0, 1)] public float EnrageChance_Sweeper = 0.75f;
    public float MaxSweepingDistance_Sweeper = 20f;
    /// <summary>
    /// Rolled per second like the other chances, but only when every other sweeping condition in
    /// ProcessSweeper holds.
    /// </summary>
    [Range(0, 1)] public float SweepingChance_Sweeper = 0.60f;
    [Range(0, 1)] public float ShootingChance_Sweeper = 0.15f;
    public float ShootingDuration_Sweeper = 1f;


    /// <summary>
    /// Filled by AddPart. Stage changes enable subsets of it and sum their PartHealth into
    /// MaxHealth.
    /// </summary>
    private List<BossPart> Parts = new List<BossPart>();

    private float _playerBossDistance;
    private float _stageTimer;
    private float _speedTimer;
    /// <summary>
    /// How long a Slow state lasts, measured on _speedTimer. A value of -1 (SlowBossState's
    /// default) ends Slow on the next processed frame, since _speedTimer restarts at 0 after the
    /// change.
    /// </summary>
    public float _speedTimeLimit;
    private float _actionTimer;

    private GameManager GM;
    private Transform _transf;

    /// <summary>
    /// Starts as Shooter without running the setter, so no parts are enabled and MaxHealth stays 0
    /// until CurrentStage is assigned.
    /// </summary>
    private BossStage _currentStage = BossStage.Shooter;
    private BossSpeedStates _speedState = BossSpeedStates.Regular;
    private BossActionStates _actionState;

    /// <summary>
    /// Hands this object to GM.SetBoss; BossAnimationManager reads GM.Boss in its Start.
    /// </summary>
    private void Awake()
    {
        GM = GameManager.Instance;
        _transf = transform;

        GM.SetBoss(gameObject);
    }

    private void OnEnable()
    {
        EventManager<string>.AddEvent("BossHit", BossHit);
        EventManager<string>.AddEvent("BossPartDestroyed", BossPartDestroyed);
    }

    private void OnDisable()
    {
        EventManager<string>.RemoveEvent("BossHit", BossHit);
        EventManager<string>.RemoveEvent("BossPartDestroyed", BossPartDestroyed);
    }

    /// <summary>
    /// Because entry work runs before the event, the speed and action events it causes are raised
    /// first. A listener reading CurrentStage during "BossStage" still sees the previous stage.
    /// </summary>
    public BossStage CurrentStage
    {
        get
        {
            return _currentStage;
        }

        set
        {
            _stageTimer = 0;
            // Enter a new state
            switch (value)
            {
                case BossStage.Introer:
                    break;
                case BossStage.Shooter:
                    SpeedState = BossSpeedStates.Regular;
                    ActionState = BossActionStates.None;

                    // Only parts whose AnimationHandle contains "Launcher_" stay enabled;
                    // MaxHealth restarts at 0 and becomes the sum of their PartHealth.
                    MaxHealth = 0;
                    foreach (var part in Parts)
                    {
                        if (part.AnimationHandle.Contains("Launcher_"))
                        {
                            part.IsEnabled = true;
                            MaxHealth += part.PartHealth;
                        }
                        else
                        {
                            part.IsEnabled = false;
                        }
                    }
                    break;
                // Assigning ActionState here also resets _actionTimer, which ProcessBehaviour
                // compares with ConstructionDuration to leave this stage.
                case BossStage.SweeperConstruct:
                    SpeedState = BossSpeedStates.Still;
                    ActionState = BossActionStates.None;
                    SweepArmLActive = true;
                    SweepArmRActive = true;
                    break;
                // Enables parts containing "Arm_" as well as the launchers.
                case BossStage.Sweeper:
                    SpeedState = BossSpeedStates.Regular;
                    ActionState = BossActionStates.None;

                    MaxHealth = 0;
                    foreach (var part in Parts)
                    {
                        if (part.AnimationHandle.Contains("Launcher_") || part.AnimationHandle.Contains("Arm_"))
                        {
                            part.IsEnabled = true;
                            MaxHealth += part.PartHealth;
                        }
                        else
                        {
                            part.IsEnabled = false;
                        }
                    }
                    break;
                case BossStage.FlamerConstruct:
                    SpeedState = BossSpeedStates.Still;
                    ActionState = BossActionStates.None;
                    SweepArmLActive = true;
                    SweepArmRActive = true;
                    break;
                // Every registered part is enabled and counted.
                case BossStage.Flamer:
                    SpeedState = BossSpeedStates.Regular;
                    ActionState = BossActionStates.None;

                    MaxHealth = 0;
                    foreach (var part in Parts)
                    {
                        part.IsEnabled = true;
                        MaxHealth += part.PartHealth;
                    }

                    break;
                // Ends the fight by setting GM's state to GameWin.
                case BossStage.Deader:
                    SpeedState = BossSpeedStates.Still;
                    ActionState = BossActionStates.None;
                    GM.GameState = GameStates.GameWin;
                    break;
                default:
                    break;
            }

            // Trigger event and set state
            EventManager<BossStage>.Invoke("BossStage", value);
            _currentStage = value;
        }
    }

    public BossSpeedStates SpeedState
    {
        get
        {
            return _speedState;
        }

        set
        {
            // Reset first so a Slow limit counts from this change.
            _speedTimer = 0;

            // Exit current state
            switch (_speedState)
            {
                case BossSpeedStates.Still:
                    break;
                case BossSpeedStates.Slow:
                    break;
                case BossSpeedStates.Regular:
                    break;
                // Leaving Enrage ends any action; if that action was Shoot, the action setter
                // raises "BossStopShooting".
                case BossSpeedStates.Enrage:
                    ActionState = BossActionStates.None;
                    break;
                default:
                    break;
            }

            // Trigger event and set state
            EventManager<BossSpeedStates>.Invoke("BossSpeed", value);
            _speedState = value;

            // Enter new state
            switch (value)
            {
                case BossSpeedStates.Still:
                    break;
                case BossSpeedStates.Slow:
                    break;
                case BossSpeedStates.Regular:
                    break;
                // _speedState is already Enrage here, so the action setter sends 1 instead of 5 as
                // the shooting time.
                case BossSpeedStates.Enrage:
                    ActionState = BossActionStates.Shoot;
                    break;
                default:
                    break;
            }
        }
    }

    public BossActionStates ActionState
    {
        get
        {
            return _actionState;
        }

        set
        {
            // Assigning the same action again still runs exit and entry and restarts the timer;
            // for example, Shoot to Shoot raises stop, then start.
            _actionTimer = 0;

            // Exit current state
            switch (_actionState)
            {
                case BossActionStates.None:
                    break;
                case BossActionStates.Shoot:
                    EventManager.Invoke("BossStopShooting");
                    break;
                case BossActionStates.Sweep:
                    break;
                case BossActionStates.Flames:
                    break;
                default:
                    break;
            }

            // Trigger event and set state
            EventManager<BossActionStates>.Invoke("BossAction", value);
            _actionState = value;

            // Enter new state
            switch (value)
            {
                case BossActionStates.None:
                    break;
                // The shooting time passed with "BossStartShooting" is 5 seconds, or 1 while
                // enraged.
                case BossActionStates.Shoot:
                    float time = 5f;
                    if (SpeedState == BossSpeedStates.Enrage)
                        time = 1;
                    EventManager<float>.Invoke("BossStartShooting", time);
                    break;
                case BossActionStates.Sweep:
                    break;
                case BossActionStates.Flames:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Advances Introer to Shooter, Shooter to SweeperConstruct, SweeperConstruct to Sweeper, and
    /// Sweeper to Deader. FlamerConstruct, Flamer and Deader have no step and leave the stage
    /// unchanged.
    /// </summary>
    public void NextStage()
    {
        switch (CurrentStage)
        {
            case BossStage.Introer:
                CurrentStage = BossStage.Shooter;
                break;
            case BossStage.Shooter:
                CurrentStage = BossStage.SweeperConstruct;
                break;
            case BossStage.SweeperConstruct:
                CurrentStage = BossStage.Sweeper;
                break;
            case BossStage.Sweeper:
                CurrentStage = BossStage.Deader;
                break;
            case BossStage.Deader:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Drops speed one level: Enrage to Regular, Regular to Slow, Slow to Still; Still stays. The
    /// limit is stored before the setter resets _speedTimer, so it counts from this call.
    /// </summary>
    public void SlowBossState(float time = -1)
    {
        _speedTimeLimit = time;
        switch (SpeedState)
        {
            case BossSpeedStates.Still:
                break;
            case BossSpeedStates.Slow:
                SpeedState = BossSpeedStates.Still;
                break;
            case BossSpeedStates.Regular:
                SpeedState = BossSpeedStates.Slow;
                break;
            case BossSpeedStates.Enrage:
                SpeedState = BossSpeedStates.Regular;
                break;
            default:
                break;
        }
    }

    private void Update()
    {
        if (GM.IsPlaying())
        {
            CalculatePlayerBossDistance();
            UpdateTimer();
            ProcessBehaviour();
            // Health becomes the sum of AddPartHealth calls since the previous Update, and the
            // accumulator is then cleared. If no part reports in between, Health reads 0.
            Health = _partsHealth;
            _partsHealth = 0;
        }
    }

    private void ProcessBehaviour()
    {
        // No transitions happen while the boss movement is not moving, but UpdateTimer has already
        // advanced the timers. So a construct stage can end on the first frame the boss moves
        // again.
        if (!GM.Boss.movement.IsMoving)
            return;
        switch (CurrentStage)
        {
            case BossStage.Introer:
                return;
            case BossStage.Shooter:
                ProcessShooter();
                break;
            // Construct stages last ConstructionDuration seconds of _actionTimer, which their
            // entry reset. For example, 4 seconds after entering SweeperConstruct, NextStage moves
            // to Sweeper.
            case BossStage.SweeperConstruct:
                if (_actionTimer >= ConstructionDuration)
                    NextStage();
                break;
            case BossStage.Sweeper:
                ProcessSweeper();
                break;
            case BossStage.FlamerConstruct:
                if (_actionTimer >= ConstructionDuration)
                    NextStage();
                break;
            case BossStage.Flamer:
                ProcessFlamer();
                break;
            case BossStage.Deader:
                break;
            default:
                break;
        }
    }

    private void ProcessShooter()
    {
        switch (SpeedState)
        {
            // Nothing should happen, this is intended to be freezed
            case BossSpeedStates.Still:
                break;
            case BossSpeedStates.Slow:
                // Check if it can return to regular
                if (_speedTimer > _speedTimeLimit)
                    SpeedState = BossSpeedStates.Regular;
                break;
            // Enrage is checked first and returns, so no action starts on the frame the boss
            // enrages. Example: at distance 80 the boss is past StartEnrageDistance_Shooter (70)
            // and rolls; at 250 it enrages at once.
            case BossSpeedStates.Regular:
                if (_playerBossDistance >= ForcedEnrageDistance ||
                (_playerBossDistance >= StartEnrageDistance_Shooter &&
                UnityEngine.Random.Range(0f, 1f) < EnrageChance_Shooter * Time.deltaTime))
                {
                    SpeedState = BossSpeedStates.Enrage;
                    return;
                }
                // A shot starts only from None and ends once ShootingDuration_Shooter has passed
                // on _actionTimer.
                if (ActionState == BossActionStates.None &&
                UnityEngine.Random.Range(0f, 1f) < ShootingChance_Shooter * Time.deltaTime)
                {
                    ActionState = BossActionStates.Shoot;
                }
                if (ActionState == BossActionStates.Shoot && _actionTimer > ShootingDuration_Shooter)
                    ActionState = BossActionStates.None;
                break;
            case BossSpeedStates.Enrage:
                // Reaching StopEnrageDistance_Shooter or closer calls SlowBossState with no limit,
                // which takes Enrage down to Regular and ends the action.
                if (_playerBossDistance <= StopEnrageDistance_Shooter)
                    SlowBossState();
                break;
            default:
                break;
        }
    }

    private void ProcessSweeper()
    {
        switch (SpeedState)
        {
            // Nothing should happen, this is intended to be freezed
            case BossSpeedStates.Still:
                break;
            case BossSpeedStates.Slow:
                // Check if it can return to regular
                if (_speedTimer > _speedTimeLimit)
                    SpeedState = BossSpeedStates.Regular;
                break;
            case BossSpeedStates.Regular:
                // These comparisons are strict, unlike the Shooter checks, so a distance of
                // exactly ForcedEnrageDistance does not force enrage here.
                if (_playerBossDistance > ForcedEnrageDistance ||
                (_playerBossDistance > StartEnrageDistance_Sweeper &&
                UnityEngine.Random.Range(0f, 1f) < EnrageChance_Sweeper * Time.deltaTime))
                {
                    SpeedState = BossSpeedStates.Enrage;
                    return;
                }
                // Sweeping needs no current action, the player closer than
                // MaxSweepingDistance_Sweeper, a successful roll, and more than 4 seconds since
                // the last action change.
                if (ActionState == BossActionStates.None &&
                    _playerBossDistance < MaxSweepingDistance_Sweeper &&
                    UnityEngine.Random.Range(0f, 1f) < SweepingChance_Sweeper * Time.deltaTime &&
                    _actionTimer > 4)
                {
                    // At least one sweep arm must still be flagged; both are set true when a
                    // construct stage begins.
                    if (SweepArmLActive || SweepArmRActive)
                    {
                        ActionState = BossActionStates.Sweep;
                    }
                }
                // Ending a sweep sets None, so the shooting roll below can start a shot in the
                // same frame.
                if (ActionState == BossActionStates.Sweep && _actionTimer > SweepDuration)
                    ActionState = BossActionStates.None;
                if (ActionState == BossActionStates.None &&
                UnityEngine.Random.Range(0f, 1f) < ShootingChance_Sweeper * Time.deltaTime)
                {
                    ActionState = BossActionStates.Shoot;
                }
                // Shots here end after ShootingDuration_Sweeper seconds on _actionTimer.
                if (ActionState == BossActionStates.Shoot && _actionTimer > ShootingDuration_Sweeper)
                    ActionState = BossActionStates.None;
                break;
            case BossSpeedStates.Enrage:
                // As in the Shooter stage, this drops Enrage to Regular and ends the current
                // action.
                if (_playerBossDistance <= StopEnrageDistance_Sweeper)
                    SlowBossState();
                break;
            default:
                break;
        }
    }

    private void ProcessFlamer()
    {

    }

    private void CalculatePlayerBossDistance()
    {
        _playerBossDistance = Common.CalculateDistanceToLastPlayer(_transf.position);
    }
    #region Timers

    /// <summary>
    /// All three timers advance together; each is reset only by its own setter.
    /// </summary>
    private void UpdateTimer()
    {
        _stageTimer += Time.deltaTime;
        _speedTimer += Time.deltaTime;
        _actionTimer += Time.deltaTime;
    }
    #endregion
    #region HealthControl

    private float maxHealth;
    private float health;
    /// <summary>
    /// Per-frame accumulator filled by AddPartHealth and emptied in Update.
    /// </summary>
    private float _partsHealth;

    public void AddPart(BossPart obj)
    {
        Parts.Add(obj);
    }

    public float MaxHealth
    {
        get { return maxHealth; }
        set { maxHealth = value; }
    }

    public float Health
    {
        get { return health; }
        set { health = value; }
    }

    public void AddPartHealth(float health)
    {
        _partsHealth += health;
    }

    /// <summary>
    /// A hit slows a Regular boss for HitSlowTime and extends an existing Slow; Still and Enrage
    /// are unchanged. For example, three hits while Regular give limits of 0.2, then 0.4, then 0.6
    /// s, counted from the first hit.
    /// </summary>
    private void BossHit(string animationHandle)
    {
        if (SpeedState == BossSpeedStates.Regular)
            SlowBossState(HitSlowTime);
        else if (SpeedState == BossSpeedStates.Slow)
            _speedTimeLimit += HitSlowTime;

        // Raised for every hit whatever the speed; Achievements uses it for "Do you even play?".
        EventManager.Invoke("BossTookDamage");
    }

    /// <summary>
    /// Advances the stage only when no registered part still has IsEnabled set as the event
    /// arrives. With an empty Parts list, any such event advances it.
    /// </summary>
    private void BossPartDestroyed(string animationHandle)
    {
        int enabled = 0;
        foreach (var part in Parts)
        {
            if (part.IsEnabled)
                enabled++;
        }
        if (enabled == 0)
        {
            NextStage();
        }
    }
    #endregion
    #region CollisionActions

    private void OnTriggerEnter(Collider other)
    {
        // Touching the boss kills a living player with Flatten.
        if (other.CompareTag("Player"))
        {
            PlayerBehaviour PB = other.GetComponent<PlayerBehaviour>();
            if (PB.PlayerState != PlayerStates.Dead)
                PB.Kill(KillingMethods.Flatten);
        }

        if (other.CompareTag("PlayerMine"))
        {
            // A mine adds 2 seconds to an existing Slow. Otherwise it drops speed one level with a
            // 2 second limit: Enrage becomes Regular, and Regular becomes Slow for 2 seconds.
            if (SpeedState == BossSpeedStates.Slow)
                _speedTimeLimit += 2;
            else
                SlowBossState(2);

            // The splat is raised with the mine's position, then the mine object is destroyed.
            EventManager<Vector3>.Invoke("MineSplat", other.transform.position);
            Destroy(other.gameObject);
        }
    }
    #endregion
}
