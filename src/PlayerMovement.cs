/*
 * Drives one racer along a path of splines: each physics step measures the real velocity, runs the
 * timed effects, detects and frees a stuck racer, checks for ground, advances along the path and
 * then applies sideways, forward and extra downward forces. Per-frame input only sets
 * SidewaysInput, the slow multiplier and PlayerBehaviour states; the forces come later in
 * FixedUpdate. Jump, crouch, trap and death effects run in ChangePlayerState when a per-player
 * event arrives. Init must run before the events can reach this racer, because every event name
 * carries the player number.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMovement : MonoBehaviour, IPathFollow
{
    [Header("General")]
    public GameObject SpeedBoostTrail;
    public Shader GhostShader;
    /// <summary>
    /// Walked by ProcessPath each step; SetPathArray appends splines to it.
    /// </summary>
    public SplineTween _splinePath;

    private int _playerNumber;
    /// <summary>
    /// Counts down in ProcessTimers; once it is at or below zero, _speedMultiplier returns to 1 on
    /// the next step.
    /// </summary>
    private float _speedMultTimer;
    private float _regularCapsuleHeight;
    [HideInInspector]
    public float SidewaysInput;
    public bool IsGrounded;

    // Bools
    private bool _isStuck;
    private float _stuckTimer;
    private bool _isConfused;
    private float _confusedTimer;
    private bool _isGhost;
    private float _ghostTimer;
    /// <summary>
    /// Set and cleared by the obstruction triggers only while ghosted; it holds ghost mode on past
    /// its timer until the racer has left the obstruction.
    /// </summary>
    private bool _insideAnObstruction;

    /// <summary>
    /// Lets OnCollisionEnter report a hit once per obstruction, not on every new contact with that
    /// same object.
    /// </summary>
    private GameObject _lastHitObj;

    //Needed Scripts
    private GameManager GM;
    private InputManager IM;
    private PlayerBehaviour PB;

    // Transforms - Comp
    private Transform _transf;
    private Rigidbody _rigid;
    private CapsuleCollider _collider;
    public float ConstructionLookDistance = 40f;

    [Header("Regular Movement")]
    public float RunningSpeed = 20f;
    public Vector3 RunningDirection = Vector3.forward;

    [Header("Speed Multipliers")]
    [Range(0, 1)]
    public float CrouchSpeedMultiplier = 0.8f;

    [Header("Sideways")]
    public float ConfusedDuration = 5;
    public float MaxSidewaysVelocity = 20f;
    public float SideWaysForce = 20000f;
    public float SidewaysDrag = 1f;

    [Header("Jumping")]
    public float JumpForce = 100000;
    [Range(0, 1)]
    public float JumpMovement = 0.5f;

    [Header("Crouching")]
    public float DuckHeight = 1f;

    [Header("Stuck")]
    public float StuckDetectionTime = 0.3f;
    [Range(0, 20)]
    public float UnstuckVelocity = 6f;

    [Header("Confused")]
    public float ConfusedTiming = 1.5f;

    // Private variables
    private float _currentVelocity = 20f;
    private float _speedMultiplier = 1f;
    private float _slowMultiplier = 1f;
    private Vector3 _oldPosition = Vector3.zero;
    /// <summary>
    /// Measured from the change in position between physics steps, so it shows how the racer really
    /// moved and not only the rigidbody's velocity.
    /// </summary>
    private Vector3 _realVelocity = Vector3.zero;

    // Crouch Stuff
    private Vector3 _regularCapsuleCenter = Vector3.zero;

    /// <summary>
    /// Taken from the spline's border force; below 0.9 it scales down sideways force that pushes
    /// toward _sidewaysLimitDirection.
    /// </summary>
    private float _sidewaysLimitMultiplier = 1f;
    private Vector3 _sidewaysLimitDirection = Vector3.zero;

	void Awake ()
    {
        GM = GameManager.Instance;
        IM = InputManager.Instance;
        _splinePath = new SplineTween();
    }
    void Start()
    {
        _transf = transform;
        _rigid = GetComponent<Rigidbody>();
        _collider = GetComponent<CapsuleCollider>();
        _regularCapsuleHeight = _collider.height;
        _regularCapsuleCenter = _collider.center;
        PB = GetComponent<PlayerBehaviour>();

        RunningDirection.Normalize();
        _transf.forward = RunningDirection;
        _currentVelocity = RunningSpeed;
    }
    /// <summary>
    /// Handlers are keyed by the player number, so OnDisable removes the right ones only if Init
    /// has already run with that same number.
    /// </summary>
    public void Init(int playerNumber)
    {
        _playerNumber = playerNumber;

        EventManager<float>.AddEvent("PlayerSpeedMult" + _playerNumber, PlayerSpeedMult);
        EventManager<float>.AddEvent("GhostMode" + _playerNumber, GhostMode);
        EventManager<float, float>.AddEvent("PlayerTimedSpeedMult" + _playerNumber, PlayerTimedSpeedMult);
        EventManager<PlayerStates>.AddEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.AddEvent("PlayerSpeedResetter" + _playerNumber, PlayerSpeedResetter);
        EventManager.AddEvent("PlayerStartConfused" + _playerNumber, StartConfused);
    }
    void OnDisable()
    {
        EventManager<float>.RemoveEvent("PlayerSpeedMult" + _playerNumber, PlayerSpeedMult);
        EventManager<float>.RemoveEvent("GhostMode" + _playerNumber, GhostMode);
        EventManager<float, float>.RemoveEvent("PlayerTimedSpeedMult" + _playerNumber, PlayerTimedSpeedMult);
        EventManager<PlayerStates>.RemoveEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.RemoveEvent("PlayerSpeedResetter" + _playerNumber, PlayerSpeedResetter);
        EventManager.RemoveEvent("PlayerStartConfused" + _playerNumber, StartConfused);
    }
    void OnDestroy()
    {
        StopAllCoroutines();
    }
	
	void Update ()
    {
        // Input is not read while the game is stopped, the racer is dead, trapped or stuck, or,
        // during the two construction stages, farther than ConstructionLookDistance from the boss.
        if (!GM.IsPlaying() || (PB.PlayerState == PlayerStates.Dead))
            return;
        if (PB.PlayerState == PlayerStates.Trapped)
            return;
        if (_isStuck)
            return;
        if ((GM.Boss.behaviour.CurrentStage == BossStage.SweeperConstruct) || (GM.Boss.behaviour.CurrentStage == BossStage.FlamerConstruct))
        {
            if (Common.CalculateDistanceToBoss(transform.position) > ConstructionLookDistance)
                return;
        }

        PlayerInput();
	}
    private void PlayerInput()
    {
        // Input
        SidewaysInput = Input.GetAxis(_playerNumber + "Horizontal");
        if (Input.GetKey(IM._left))
            SidewaysInput = -1;
        if (Input.GetKey(IM._right))
            SidewaysInput = 1;

        if (_isConfused)
            SidewaysInput *= -1f;

        float slowBorder = 0.8f;
        // A positive slow axis lowers speed by up to 80%: 0.5 gives 1 - 0.4 = 0.6, 1 gives 0.2.
        // Between -0.2 and 0 the multiplier goes back to 1; at -0.2 or below it keeps its last
        // value.
        if (Input.GetAxis(_playerNumber + "Slow") > 0)
            _slowMultiplier = 1 - (Input.GetAxis(_playerNumber + "Slow") * slowBorder);
        else if (Input.GetAxis(_playerNumber + "Slow") > -0.2f)
            _slowMultiplier = 1;

        if ((Input.GetButtonDown(_playerNumber + "Jump")) || (Input.GetKeyDown(IM._jump)))
        {
            // Only the state is set here; the upward force is added in the Jumping case of
            // ChangePlayerState.
            if ((IsGrounded) && (PB.PlayerState != PlayerStates.Superjump))
            {
                    PB.PlayerState = PlayerStates.Jumping;
                    IsGrounded = false;
            }
        }
        if ((Input.GetButtonDown(_playerNumber + "Crouch")) || (Input.GetKeyDown(IM._crouch)))
        {
            PB.PlayerState = PlayerStates.Crouching;
        }
        else if ((Input.GetButtonUp(_playerNumber + "Crouch")) || (Input.GetKeyUp(IM._crouch)))
        {
            PB.PlayerState = PlayerStates.Running;
        }

    }
    void FixedUpdate()
    {
        if (!GM.IsPlaying() || (PB.PlayerState == PlayerStates.Dead))
            return;
            // Updated before the boss-distance check, so the measured velocity stays current even
            // while the rest of the step is skipped.
            _realVelocity = (_transf.position - _oldPosition) / Time.deltaTime;
            _oldPosition = _transf.position;
        if ((GM.Boss.behaviour.CurrentStage == BossStage.SweeperConstruct) || (GM.Boss.behaviour.CurrentStage == BossStage.FlamerConstruct))
        {
            if (Common.CalculateDistanceToBoss(transform.position) > ConstructionLookDistance)
                return;
        }

        // Timers run before the trapped check, so boosts, confusion and ghost mode keep counting
        // down while the racer is trapped.
        ProcessTimers();

        if (PB.PlayerState == PlayerStates.Trapped)
            return;
        ProcessStuck();

        if (_isStuck)
            return;

        // Ground, then path, then movement: the path sets RunningDirection and the border limit
        // that ProcessMovement uses, and IsGrounded picks the air-control factor.
        GetGrounded();
        ProcessPath();
        ProcessMovement();
    }

    /// <summary>
    /// The speed multiplier resets to 1 once its timer runs out.
    /// </summary>
    private void ProcessTimers()
    {
        float delta = Time.deltaTime;
        // Speed boost timer
        if (_speedMultTimer > 0)
        {
            _speedMultTimer -= delta;
        }
        else if (_speedMultiplier != 1)
        {
            _speedMultiplier = 1;
            SpeedBoostTrail.SetActive(false);
        }

        if (_isConfused)
        {
            if (_confusedTimer > 0)
                _confusedTimer -= delta;
            else
            {
                _isConfused = false;
                EventManager.Invoke("PlayerEndConfused" + _playerNumber);
            }
        }
        if (_isGhost)
        {
            if (_ghostTimer > 0)
                _ghostTimer -= Time.deltaTime;
            else
            {
                if (!_insideAnObstruction)
                {
                    _isGhost = false;
                    gameObject.layer = LayerMask.NameToLayer("Player");
                    gameObject.GetComponentInChildren<Renderer>().material.shader = Shader.Find("Diffuse");
                    // Both renderers get their shader back, just as GhostMode swapped them, and
                    // the layer returns to Player so obstructions collide again.
                    gameObject.transform.FindChild("Squirrel").FindChild("Squirrel_A").FindChild("Squirrel_A").GetComponent<Renderer>().material.shader = Shader.Find("Diffuse");
                    EventManager.Invoke("PlayerEndGhost" + _playerNumber);
                }
            }
        }

    }
    private void ProcessStuck()
    {
        if (!_isStuck)
        {
            // Stuck means forward real speed under half the target speed, as ProcessMovement sets
            // it, for longer than StuckDetectionTime; e.g. target 20 gives a 10 threshold.
            float targetVelocity = _currentVelocity * _speedMultiplier * _slowMultiplier;
            if (PB.PlayerState == PlayerStates.Crouching)
                targetVelocity *= CrouchSpeedMultiplier;
            if (_transf.InverseTransformDirection(_realVelocity).z < targetVelocity * 0.5f)
            {
                _stuckTimer += Time.deltaTime;
                // Check Stuck
                if (_stuckTimer > StuckDetectionTime)
                {
                    EventManager.Invoke("PlayerStartStuck" + _playerNumber);
                    _isStuck = true;
                    _rigid.useGravity = false;
                }
            }
            else
            {
                _stuckTimer = 0;
            }
        }
        else
        {
            _stuckTimer = 0;
            // While stuck, gravity is off and the racer is lifted by UnstuckVelocity per second
            // and pushed forward until it clears the obstacle.
            _transf.position += Vector3.up * UnstuckVelocity * Time.deltaTime;
            float currentVelocity = _currentVelocity * _speedMultiplier * _slowMultiplier;
            if (_transf.InverseTransformDirection(_rigid.velocity).z < currentVelocity)
                _rigid.AddForce(RunningDirection * 20000f);
            // It is freed once real forward speed passes 75% of the base speed without
            // multipliers; with 20 that is 15. OnCollisionExit can also free it sooner.
            if (_transf.InverseTransformDirection(_realVelocity).z > _currentVelocity * 0.75f)
            {
                _isStuck = false;
                _rigid.useGravity = true;
            }

        }
    }
    private void GetGrounded()
    {
        bool oldIsGrounded = IsGrounded;

        // Get Grounded
        Ray ray = new Ray(_transf.position - new Vector3(0, -0.1f, 0), -_transf.up);
        RaycastHit hit;
        bool hasHit = Physics.Raycast(ray, out hit);
        // 0.966 is about cos 15°; near-flat ground needs to be within 0.2, steeper ground within 1
        // to count as grounded, and with nothing below the racer is in the air.
        if (Mathf.Abs(Vector3.Dot(hit.normal, Vector3.up)) > 0.966f)
            IsGrounded = hasHit && hit.distance < 0.2f;
        else
            IsGrounded = hasHit && hit.distance < 1f;


        // On landing from the air, a racer not yet Running goes to Crouching if crouch is held,
        // else Running; a jump whose PB.BehaviourTimer is under 0.1 is left alone, so takeoff
        // still close to the ground doesn't end it.
        if (!oldIsGrounded)
            if (IsGrounded)
                if (PB.PlayerState != PlayerStates.Running)
                    if ((PB.PlayerState != PlayerStates.Jumping) || (PB.BehaviourTimer >= 0.1f))
                        if ((Input.GetButton(_playerNumber + "Crouch")) || (Input.GetKey(IM._crouch)))
                            PB.PlayerState = PlayerStates.Crouching;
                        else
                            PB.PlayerState = PlayerStates.Running;

    }
    private void ProcessPath()
    {
        // Before the first spline, only the border limit is taken, and the path moves to the next
        // spline once its first point lies behind the racer.
        if (_splinePath.IsBeforeFirstSpline)
        {
            _sidewaysLimitMultiplier = _splinePath.GetBorderForce(0f, _transf, out _sidewaysLimitDirection);
            if (_transf.InverseTransformPoint(_splinePath.GetPoint(0)).z < 0f)
            {
                _splinePath.NextSpline();
            }
        }
        else if (_splinePath.GetListSize() <= 0)
        {
            _sidewaysLimitMultiplier = _splinePath.GetBorderForce(0f, _transf, out _sidewaysLimitDirection);
            RunningDirection = _splinePath.GetDirection(0f, false);
        }
        else
        {
            Vector3 firstNormalStraight = _splinePath.GetStraight(0);
            Quaternion firstNormalRotation = Quaternion.LookRotation(firstNormalStraight.normalized);
            // The racer's offset from the next point, in a frame along the current straight; a
            // positive z means the point has been passed, so the path moves on and the offset is
            // taken again.
            Vector3 firstNormalSubtractedPosition = Quaternion.Inverse(firstNormalRotation) * (this._transf.position - _splinePath.GetNextPoint());
            if (firstNormalSubtractedPosition.z > 0f)
            {
                _splinePath.NextSpline();
                firstNormalSubtractedPosition = Quaternion.Inverse(firstNormalRotation) * (this._transf.position - _splinePath.GetNextPoint());
                firstNormalStraight = _splinePath.GetStraight(0);
            }
            // t is how far along the straight the racer is: with length 10 and the racer 4 before
            // the next point, z is -4, t = 0.4, and after the flip 0.6. Clamping keeps t in 0 to 1
            // when the racer is behind the start.
            float t = -firstNormalSubtractedPosition.z / firstNormalStraight.magnitude;

            t = Mathf.Clamp01(t);
            t = 1 - t;

            RunningDirection = _splinePath.GetDirection(t, true);
            // The racer is turned to face the path direction on every step, which also turns the
            // local axes that the forces use.
            _transf.forward = RunningDirection;
            _sidewaysLimitMultiplier = _splinePath.GetBorderForce(t, _transf, out _sidewaysLimitDirection);
        }
    }
    private void ProcessMovement()
    {
        // Sideways
        float jumpMovement = 1f;
        if (!IsGrounded)
            jumpMovement = JumpMovement;
        // In the air, sideways force is scaled by JumpMovement, so with 0.5 steering has half the
        // force.
        Vector3 sidewaysForce = -_transf.right * SidewaysInput * SideWaysForce * jumpMovement;

        if (_sidewaysLimitMultiplier < 0.9f)
            if (Vector3.Dot(sidewaysForce.normalized, _sidewaysLimitDirection) > 0f)
                sidewaysForce *= _sidewaysLimitMultiplier;

        // Force is added only while local sideways speed is under MaxSidewaysVelocity, which caps
        // lateral speed without clamping it directly.
        if (Mathf.Abs(_transf.InverseTransformDirection(_rigid.velocity).x) < MaxSidewaysVelocity)
        {
            _rigid.AddForce(sidewaysForce);
        }

        // Forward
        float currentVelocity = _currentVelocity * _speedMultiplier * _slowMultiplier;
        if (PB.PlayerState == PlayerStates.Crouching)
            currentVelocity *= CrouchSpeedMultiplier;
        // A fixed force pushes forward while local forward speed is under the target; with boost
        // 1.5, slow 1 and crouch 0.8 from base 20, the target is 24.
        if (_transf.InverseTransformDirection(_rigid.velocity).z < currentVelocity)
            _rigid.AddForce(RunningDirection * 20000f);

        // Gravity
        if (!IsGrounded)
            if ((PB.PlayerState != PlayerStates.Superjump) && (PB.PlayerState != PlayerStates.Jumping))
                _rigid.AddForce(Physics.gravity * _rigid.mass / 2f);

        float drag = _rigid.velocity.y * _rigid.drag;
        float gravity = Physics.gravity.y;

        // Takes flywheel into account so that the speed wont turn negative
        float flywheel = 1f - Time.deltaTime * _rigid.drag * 0.5f;

        // With drag 0, flywheel is 1 and this adds one more gravity times mass; with drag, the
        // vertical drag term is added and the sum is divided by flywheel, e.g. by 0.99 for drag 1
        // and a 0.02 step.
        _rigid.AddForce(new Vector3(0f, (drag + gravity) / flywheel * _rigid.mass, 0f));

    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Obstruction"))
        {
            if (_isGhost)
            {
                // Only tracked while ghosted; ProcessTimers won't end ghost mode while this is
                // true.
                _insideAnObstruction = true;
            }
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Obstruction"))
        {
            if (_isGhost)
            {
                _insideAnObstruction = false;
            }
        }
    }
    void OnCollisionEnter(Collision info)
    {
        if (info.gameObject.CompareTag("Obstruction"))
        {
            if (!_isStuck)
            {
                // Touching the same obstruction again in a row raises no second hit event; another
                // object does.
                if (info.gameObject != _lastHitObj)
                {
                    EventManager.Invoke("PlayerHitObject" + _playerNumber);
                }
                _lastHitObj = info.gameObject;
            }
        }
    }
    void OnCollisionExit(Collision info)
    {
        if (info.gameObject.CompareTag("Obstruction"))
        {
            if (_isStuck)
            {
                // Leaving an obstruction ends the stuck state at once and turns gravity back on,
                // without waiting for the speed check in ProcessStuck.
                _isStuck = false;
                _rigid.useGravity = true;
            }
        }
    }
    private void ChangePlayerState(PlayerStates state)
    {
        // The first switch undoes the effects of the current PB.PlayerState, and the second
        // applies those of the new state.
        switch (PB.PlayerState)
        {
            case PlayerStates.Running:
                break;
            case PlayerStates.Jumping:
                break;
            case PlayerStates.Superjump:
                break;
            case PlayerStates.Crouching:
                _collider.height = _regularCapsuleHeight;
                _collider.center = _regularCapsuleCenter;
                break;
            case PlayerStates.Trapped:
                // Leaving Trapped restores RunningSpeed, so any earlier PlayerSpeedMult change is
                // lost.
                _currentVelocity = RunningSpeed;
                break;
            case PlayerStates.Dead:
                break;
            default:
                break;
        }
        switch (state)
        {
            case PlayerStates.Running:
                break;
            case PlayerStates.Jumping:
                _rigid.AddForce(Vector3.up * JumpForce);
                break;
            case PlayerStates.Superjump:
                // Coming from Jumping, which already added one JumpForce, adds one more; from any
                // other state it adds two at once.
                if (PB.PlayerState == PlayerStates.Jumping)
                    _rigid.AddForce(Vector3.up * JumpForce);
                else
                    _rigid.AddForce(Vector3.up * JumpForce * 2f);
                break;
            case PlayerStates.Crouching:
                _collider.height = DuckHeight;
                if (IsGrounded)
                    _collider.center = new Vector3(_regularCapsuleCenter.x, (DuckHeight / 2f), _regularCapsuleCenter.z);
                else
                    _collider.center = new Vector3(_regularCapsuleCenter.x, _regularCapsuleHeight - (DuckHeight / 2f), _regularCapsuleCenter.z);
                break;
            case PlayerStates.Trapped:
                _currentVelocity = 0f;
                _rigid.velocity = Vector3.zero;
                break;
            case PlayerStates.Dead:
                _currentVelocity = 0;
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                // Death frees all rigidbody constraints, flattens the racer to 0.02 height and
                // moves it to the PlayerDead layer.
                _transf.localScale = new Vector3(_transf.localScale.x, 0.02f, _transf.localScale.z);
                gameObject.layer = LayerMask.NameToLayer("PlayerDead");
                break;
            default:
                break;
        }
    }
    private void PlayerSpeedMult(float multiplier)
    {
        // Multiplies compound on the base speed: 20 then 1.5 gives 30, and 1.5 again gives 45,
        // until PlayerSpeedResetter or leaving Trapped.
        _currentVelocity *= multiplier;
        if (multiplier > 1f)
            SpeedBoostTrail.SetActive(true);
        else
            SpeedBoostTrail.SetActive(false);
    }
    private void GhostMode(float time)
    {
        // A new ghost call while already ghosted adds its time to what is left.
        if (_isGhost)
            _ghostTimer += time;
        else
            _ghostTimer = time;
        _isGhost = true;

        gameObject.GetComponentInChildren<Renderer>().material.shader = GhostShader;
        gameObject.transform.FindChild("Squirrel").FindChild("Squirrel_A").FindChild("Squirrel_A").GetComponent<Renderer>().material.shader = GhostShader;
        // Only this racer moves to the layer that passes through the CollisionEnvironment layer.
        gameObject.layer = LayerMask.NameToLayer("PlayerGhost");
    }
    private void PlayerTimedSpeedMult(float multiplier, float time)
    {
        // The newest multiplier replaces the old one, but the durations add: 1.5 for 3 with 2
        // seconds left gives 5 seconds.
        _speedMultiplier = multiplier;
        if (_speedMultTimer <= 0f)
            _speedMultTimer = time;
        else
            _speedMultTimer += time;

        if (multiplier > 1f)
            SpeedBoostTrail.SetActive(true);
        else
            SpeedBoostTrail.SetActive(false);
    }
    private void PlayerSpeedResetter()
    {
        _currentVelocity = RunningSpeed;
        SpeedBoostTrail.SetActive(false);
    }
    private void StartConfused()
    {
        _isConfused = true;
        _confusedTimer = ConfusedDuration;
    }

    public void SetPathArray(List<Spline> splines)
    {
        // An empty list is ignored, so the path keeps what it has.
        if (splines.Count <= 0)
            return;

        _splinePath.AddSplines(splines);
    }
    public Vector3 GetForwardVelocity()
    {
        // Measured velocity in the racer's own axes, so z is the forward speed along the current
        // running direction.
        return _transf.InverseTransformDirection(_realVelocity);
    }
}
