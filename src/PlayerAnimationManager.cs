/*
 * Drives one racer's deer and squirrel Animator parameters from event-bus messages and from
 * per-frame movement input. OnEnable and OnDisable subscribe handlers to events whose names end in
 * the racer's number, and Start re-subscribes once that number has been read from PlayerBehaviour,
 * then fetches both animators from GameManager's record for that number. Update turns sideways
 * input into left/right booleans and forward speed into a float, and for racer 0 it also ends the
 * intro when the deer's start clip finishes. State handlers first clear the boolean for the state
 * being left, then set the one for the new state, while one-shot actions set a boolean that
 * DisableState clears shortly after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerAnimationManager : MonoBehaviour
{
    private GameManager GM;

    /// <summary>
    /// Latches true once the deer animator is seen in Deer_Start_Animation, so Update ends the
    /// intro only after that clip has been entered and then left, never before it starts.
    /// </summary>
    public bool _introStarted;

    /// <summary>
    /// Stays 0 until Start copies PB.PlayerNumber; it is the suffix of every per-racer event name,
    /// so this component hears only its own racer's events.
    /// </summary>
    private int _playerNumber;

    private PlayerBehaviour PB;
    private PlayerMovement PM;

    /// <summary>
    /// Both animators are taken from GameManager's player record in Start, not from this
    /// GameObject, so they are set only once Start has run.
    /// </summary>
    private Animator _deerAnim;
    private Animator _squirrelAnim;

    void Awake ()
    {
        GM = GameManager.Instance;
        // GetComponent means PlayerBehaviour and PlayerMovement must sit on the same GameObject as
        // this component.
        PB = GetComponent <PlayerBehaviour>();
        PM = GetComponent <PlayerMovement>();
    }

    void Start()
    {
        // OnEnable ran before Init gave the racer its number: the handlers move to that number.
        OnDisable();
        _playerNumber = PB.PlayerNumber;
        OnEnable();
        _deerAnim = GM.GetPlayer(_playerNumber).deerAnimator;
        _squirrelAnim = GM.GetPlayer(_playerNumber).squirrelAnimator;
    }
    
	void OnEnable()
    {
        // On first enable _playerNumber is still 0; Start keys these events to the racer's number.
        EventManager<PlayerStates>.AddEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.AddEvent("PlayerStartStuck" + _playerNumber, PlayerStartStuck);
        EventManager.AddEvent("PlayerFire" + _playerNumber, PlayerFire);
        EventManager.AddEvent("TreeSapMineLaunch" + _playerNumber, TreeSapMineLaunch);
        // BossStage, GameState and SkipIntro are global names without the racer's number, so every
        // racer's manager reacts to them.
        EventManager<BossStage>.AddEvent("BossStage", ChangeBossStage);
        EventManager<GameStates>.AddEvent("GameState", ChangeGameState);

        EventManager.AddEvent("SkipIntro", SkipIntro);
    }

    void OnDisable()
    {
        // Removal builds names from the current _playerNumber, so it must equal the number used
        // when adding; the OnDisable/OnEnable pair in Start keeps the two in step.
        EventManager<PlayerStates>.RemoveEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.RemoveEvent("PlayerStartStuck" + _playerNumber, PlayerStartStuck);
        EventManager.RemoveEvent("PlayerFire" + _playerNumber, PlayerFire);
        EventManager.RemoveEvent("TreeSapMineLaunch" + _playerNumber, TreeSapMineLaunch);
        EventManager<BossStage>.RemoveEvent("BossStage", ChangeBossStage);
        EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);

        EventManager.RemoveEvent("SkipIntro", SkipIntro);
    }

    void Update()
    {
        // Only racer 0 drives the move out of Intro, so with two racers the game state is changed
        // once rather than twice.
        if (GM.GameState == GameStates.Intro && _playerNumber == 0)
        {
            if (!_introStarted)
            {
                if (_deerAnim.GetCurrentAnimatorStateInfo(0).IsName("Deer_Start_Animation"))
                {
                    _introStarted = true;
                }
            }
            if (_introStarted)
            {
                if (!_deerAnim.GetCurrentAnimatorStateInfo(0).IsName("Deer_Start_Animation"))
                {
                    // With 2 players the game moves to TwoPlayer; any count other than 1 or 2
                    // leaves it in Intro.
                    if (GM.AmountOfPlayers == 1)
                    {
                        GM.GameState = GameStates.OnePlayer;
                    }
                    else if (GM.AmountOfPlayers == 2)
                    {
                        GM.GameState = GameStates.TwoPlayer;
                    }
                    
                }
            }
        }

        // The sides are swapped relative to the input sign: input -0.5 sets Moving_Right and
        // MovingRight, +0.5 sets the Left pair, and anything within ±0.01 clears all four.
        if (PM.SidewaysInput < -0.01f)
        {
            _deerAnim.SetBool("Moving_Left", false);
            _deerAnim.SetBool("Moving_Right", true);

            _squirrelAnim.SetBool("MovingLeft", false);
            _squirrelAnim.SetBool("MovingRight", true);
        }
        else if (PM.SidewaysInput > 0.01f)
        {
            _deerAnim.SetBool("Moving_Left", true);
            _deerAnim.SetBool("Moving_Right", false);

            _squirrelAnim.SetBool("MovingLeft", true);
            _squirrelAnim.SetBool("MovingRight", false);
        }
        else
        {
            _deerAnim.SetBool("Moving_Left", false);
            _deerAnim.SetBool("Moving_Right", false);

            _squirrelAnim.SetBool("MovingLeft", false);
            _squirrelAnim.SetBool("MovingRight", false);
        }

        // Scales forward speed so that full running speed gives 2 and half speed gives 1, e.g. z =
        // 5 with RunningSpeed 10 sets 1.
        _deerAnim.SetFloat("RunningSpeed", 2 * PM.GetForwardVelocity().z / PM.RunningSpeed);
    }

    void ChangePlayerState(PlayerStates state)
    {
        // PB.PlayerState still holds the previous state here, because PlayerBehaviour raises this
        // event before storing the new value. Jumping and Superjump share the Jump parameter,
        // Running touches only the deer, and states without a case (such as Dead) change nothing.
        switch (PB.PlayerState)
        {
            case PlayerStates.Running:
                _deerAnim.SetBool("Run", false);
                break;

            case PlayerStates.Jumping:
                _deerAnim.SetBool("Jump", false);
                _squirrelAnim.SetBool("Jump", false);
                break;

            case PlayerStates.Superjump:
                _deerAnim.SetBool("Jump", false);
                _squirrelAnim.SetBool("Jump", false);
                break;

            case PlayerStates.Crouching:
                _deerAnim.SetBool("Crouch", false);
                _squirrelAnim.SetBool("Crouch", false);
                break;

            case PlayerStates.Trapped:
                _deerAnim.SetBool("Crash", false);
                _squirrelAnim.SetBool("Crash", false);
                break;
        }

        switch (state)
        {
            case PlayerStates.Running:
                _deerAnim.SetBool("Run", true);
                break;

            case PlayerStates.Jumping:
                _deerAnim.SetBool("Jump", true);
                _squirrelAnim.SetBool("Jump", true);
                break;

            case PlayerStates.Superjump:
                _deerAnim.SetBool("Jump", true);
                _squirrelAnim.SetBool("Jump", true);
                break;

            case PlayerStates.Crouching:
                _deerAnim.SetBool("Crouch", true);
                _squirrelAnim.SetBool("Crouch", true);
                break;

            case PlayerStates.Trapped:
                _deerAnim.SetBool("Crash", true);
                _squirrelAnim.SetBool("Crash", true);
                break;
        }
    }

    void PlayerStartStuck()
    {
        // Crash is set on both animators and cleared 0.1 s later, giving a short pulse rather than
        // a held state.
        _deerAnim.SetBool("Crash", true);
        _squirrelAnim.SetBool("Crash", true);
        StartCoroutine(DisableState(_deerAnim, "Crash", 0.1f));
        StartCoroutine(DisableState(_squirrelAnim, "Crash", 0.1f));
    }

    void PlayerFire()
    {
        // Fires on the same PlayerFire event PlayerBehaviour handles, so the throw pulse plays
        // alongside each launch request.
        _squirrelAnim.SetBool("ThrowingNuts", true);
        StartCoroutine(DisableState(_squirrelAnim, "ThrowingNuts", 0.1f));
    }

    void TreeSapMineLaunch()
    {
        _squirrelAnim.SetBool("DroppingMines", true);
        StartCoroutine(DisableState(_squirrelAnim, "DroppingMines", 0.1f));
    }

    void ChangeBossStage(BossStage stage)
    {
        // Clears Reconstruction if the boss's CurrentStage is a construct stage, then sets it if
        // the incoming stage is one; both construct stages share the parameter, so going from one
        // to the other leaves it true.
        switch (GM.Boss.behaviour.CurrentStage)
        {
            case BossStage.SweeperConstruct:
                _deerAnim.SetBool("Reconstruction", false);
                break;

            case BossStage.FlamerConstruct:
                _deerAnim.SetBool("Reconstruction", false);
                break;
        }

        switch (stage)
        {
            case BossStage.SweeperConstruct:
                _deerAnim.SetBool("Reconstruction", true);
                break;

            case BossStage.FlamerConstruct:
                _deerAnim.SetBool("Reconstruction", true);
                break;
        }
    }

    void ChangeGameState(GameStates state)
    {
        // Menu is only ever cleared here, since the MainMenu case below sets nothing. GameWin
        // pulses the deer's Reconstruction for 1.5 s.
        switch (GM.GameState)
        {
            case GameStates.MainMenu:
                _deerAnim.SetBool("Menu", false);
                _squirrelAnim.SetBool("Menu", false);
                break;

            case GameStates.Intro:
                _deerAnim.SetBool("IntroSequence", false);
                _squirrelAnim.SetBool("IntroSequence", false);
                break;
        }

        switch (state)
        {
            case GameStates.MainMenu:
                break;

            case GameStates.Intro:
                _deerAnim.SetBool("IntroSequence", true);
                _squirrelAnim.SetBool("IntroSequence", true);
                break;

            case GameStates.GameWin:
                _deerAnim.SetBool("Reconstruction", true);
                StartCoroutine(DisableState(_deerAnim, "Reconstruction", 1.5f));
                break;
        }
    }

    IEnumerator DisableState(Animator anim, string parameter, float time = 0.1f)
    {
        // WaitForSeconds counts scaled game time, so the boolean stays set for longer if the time
        // scale is lowered.
        yield return new WaitForSeconds(time);
        anim.SetBool(parameter, false);
    }

    void SkipIntro()
    {
        // Jumps both animators to 99.9% of their start clips so they end almost at once; racer 0's
        // Update then sees the deer leave its clip and ends the intro.
        _deerAnim.Play("Deer_Start_Animation", 0, 0.999f);
        _squirrelAnim.Play("Start_Squirrel", 0, 0.999f);
    }
}
