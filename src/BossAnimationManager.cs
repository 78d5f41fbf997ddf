/*
 * Translates boss and game events from EventManager into parameters on the boss Animator, which
 * Start takes from GameManager's Boss along with its BossBehaviour. Most one-shot animations are
 * bools set true and cleared 0.1 seconds later by DisableState, so they act like triggers. The
 * string handlers build a parameter name from a prefix plus the part handle. They set it only when
 * HasParameterOfType reports a bool of that name, and log an error otherwise. The speed and action
 * handlers read BB's current state as the state being left, which works because BossBehaviour
 * raises "BossSpeed" and "BossAction" before storing the new value.
 */
using UnityEngine;
using System.Collections;

public class BossAnimationManager : MonoBehaviour
{
    private GameManager GM;
    private Animator _bossAnim;
    private BossBehaviour BB;

    /// <summary>
    /// Handlers subscribe in OnEnable, which runs before Start, yet they use _bossAnim and BB,
    /// which are only assigned in Start.
    /// </summary>
    private void Awake()
    {
        GM = GameManager.Instance;
    }

    private void Start()
    {
        _bossAnim = GM.Boss.animator;
        BB = GM.Boss.behaviour;
    }

    private void OnEnable()
    {
        EventManager<BossStage>.AddEvent("BossStage", ChangeBossStage);
        EventManager<BossSpeedStates>.AddEvent("BossSpeed", ChangeBossSpeed);
        EventManager<BossActionStates>.AddEvent("BossAction", ChangeBossAction);
        EventManager<string>.AddEvent("BossHit", BossHit);
        EventManager<string>.AddEvent("ShootLauncher", ShootLauncher);
        EventManager<string>.AddEvent("BossPartDestroyed", BossPartDestroy);
        EventManager<string>.AddEvent("StartSweepMovement", SweepStart);
        EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
    }

    private void OnDisable()
    {
        EventManager<BossStage>.RemoveEvent("BossStage", ChangeBossStage);
        EventManager<BossSpeedStates>.RemoveEvent("BossSpeed", ChangeBossSpeed);
        EventManager<BossActionStates>.RemoveEvent("BossAction", ChangeBossAction);
        EventManager<string>.RemoveEvent("BossHit", BossHit);
        EventManager<string>.RemoveEvent("ShootLauncher", ShootLauncher);
        EventManager<string>.RemoveEvent("BossPartDestroyed", BossPartDestroy);
        EventManager<string>.RemoveEvent("StartSweepMovement", SweepStart);
        EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
    }

    private void ChangeBossStage(BossStage stage)
    {
        switch (stage)
        {
            // Entering SweeperConstruct pulses the launcher rebuild and clears the three launcher
            // Destroy_ bools that BossPartDestroy left set.
            case BossStage.SweeperConstruct:
                _bossAnim.SetBool("Reconstruct_Launchers", true);
                StartCoroutine(DisableState(_bossAnim, "Reconstruct_Launchers"));
                _bossAnim.SetBool("Destroy_Launcher_R", false);
                _bossAnim.SetBool("Destroy_Launcher_L", false);
                _bossAnim.SetBool("Destroy_Launcher_M", false);
                break;
            // FlamerConstruct does the same for launchers and also rebuilds and clears both arms;
            // other stages leave the animator alone.
            case BossStage.FlamerConstruct:
                _bossAnim.SetBool("Reconstruct_Launchers", true);
                _bossAnim.SetBool("Reconstruct_Arms", true);
                StartCoroutine(DisableState(_bossAnim, "Reconstruct_Launchers"));
                StartCoroutine(DisableState(_bossAnim, "Reconstruct_Arms"));
                _bossAnim.SetBool("Destroy_Launcher_R", false);
                _bossAnim.SetBool("Destroy_Launcher_L", false);
                _bossAnim.SetBool("Destroy_Launcher_M", false);
                _bossAnim.SetBool("Destroy_Arm_R", false);
                _bossAnim.SetBool("Destroy_Arm_L", false);
                break;
        }
    }

    private void ChangeBossSpeed(BossSpeedStates state)
    {
        // BB.SpeedState still holds the old state here, so this clears Slowed when leaving Slow.
        switch (BB.SpeedState)
        {
            case BossSpeedStates.Still:
                break;
            case BossSpeedStates.Slow:
                _bossAnim.SetBool("Slowed", false);
                break;
            case BossSpeedStates.Regular:
                break;
            case BossSpeedStates.Enrage:
                break;
        }

        // Enrage is a short pulse, while Slowed stays true until the speed later changes away from
        // Slow.
        switch (state)
        {
            case BossSpeedStates.Still:
                break;
            case BossSpeedStates.Slow:
                _bossAnim.SetBool("Slowed", true);
                break;
            case BossSpeedStates.Regular:
                break;
            case BossSpeedStates.Enrage:
                _bossAnim.SetBool("Enrage", true);
                StartCoroutine(DisableState(_bossAnim, "Enrage"));
                break;
        }
    }

    private void ChangeBossAction(BossActionStates state)
    {
        // BB.ActionState is still the old action, so leaving Sweep winds the saws down over 3
        // seconds.
        switch (BB.ActionState)
        {
            case BossActionStates.Sweep:
                StartCoroutine(SawbladesSpinOut(3f));
                break;
        }

        // Entering Sweep winds the saws up over 3 seconds; Flames is a short pulse.
        switch (state)
        {
            case BossActionStates.Sweep:
                StartCoroutine(SawbladesSpinUp(3f));
                break;
            case BossActionStates.Flames:
                _bossAnim.SetBool("FlameThrower", true);
                StartCoroutine(DisableState(_bossAnim, "FlameThrower"));
                break;
        }
    }

    private IEnumerator SawbladesSpinUp(float time)
    {
        _bossAnim.SetBool("SawsActive", true);
        // Each frame adds deltaTime/time. With time 3 at 60 fps that is about 0.0056 per frame, so
        // SawSpeed climbs from 0 to 1 in roughly 180 frames.
        for (float i = 0; i < 1; i += Time.deltaTime / time)
        {
            _bossAnim.SetFloat("SawSpeed", i);
            yield return null;
        }
        // The loop exits with its last written value just below 1, so the final value is set here.
        _bossAnim.SetFloat("SawSpeed", 1f);
        yield return null;
    }

    private IEnumerator SawbladesSpinOut(float time)
    {
        // Mirrors the spin-up from 1 toward 0. SawsActive is cleared only after the ramp ends, so
        // the saws count as active while slowing.
        for (float i = 1; i > 0; i -= Time.deltaTime / time)
        {
            _bossAnim.SetFloat("SawSpeed", i);
            yield return null;
        }
        _bossAnim.SetFloat("SawSpeed", 0f);
        _bossAnim.SetBool("SawsActive", false);
        yield return null;
    }

    private void BossHit(string animationHandle)
    {
        // For example, a handle "Arm_L" becomes the parameter "Hit_Arm_L".
        animationHandle = "Hit_" + animationHandle;
        if (_bossAnim.HasParameterOfType(animationHandle, AnimatorControllerParameterType.Bool))
        {
            _bossAnim.SetBool(animationHandle, true);
            StartCoroutine(DisableState(_bossAnim, animationHandle));
        }
        else
        {
            Debug.LogError("Animator " + _bossAnim + " doesn't have the parameter: " + animationHandle);
        }
    }

    private void ShootLauncher(string animationHandle)
    {
        // Same check-and-pulse pattern, using the "Shoot_" prefix.
        animationHandle = "Shoot_" + animationHandle;
        if (_bossAnim.HasParameterOfType(animationHandle, AnimatorControllerParameterType.Bool))
        {
            _bossAnim.SetBool(animationHandle, true);
            StartCoroutine(DisableState(_bossAnim, animationHandle));
        }
        else
        {
            Debug.LogError("Animator " + _bossAnim + " doesn't have the parameter: " + animationHandle);
        }
    }

    /// <summary>
    /// Plays the Hit_ pulse, then sets Destroy_ for the same handle. Destroy_ has no timer, so it
    /// stays true until ChangeBossStage clears it when a construct stage begins.
    /// </summary>
    private void BossPartDestroy(string animationHandle)
    {
        string tempHandle = "Hit_" + animationHandle;
        if (_bossAnim.HasParameterOfType(tempHandle, AnimatorControllerParameterType.Bool))
        {
            _bossAnim.SetBool(tempHandle, true);
            StartCoroutine(DisableState(_bossAnim, tempHandle));
        }
        else
        {
            Debug.LogError("Animator " + _bossAnim + " doesn't have the parameter: " + tempHandle);
        }

        tempHandle = "Destroy_" + animationHandle;
        if (_bossAnim.HasParameterOfType(tempHandle, AnimatorControllerParameterType.Bool))
        {
            // During SweeperConstruct or FlamerConstruct the Destroy_ bool is not set, keeping the
            // values ChangeBossStage cleared.
            if (GM.Boss.behaviour.CurrentStage != BossStage.SweeperConstruct && GM.Boss.behaviour.CurrentStage != BossStage.FlamerConstruct)
            {
                _bossAnim.SetBool(tempHandle, true);
            }
        }
        else
        {
            Debug.LogError("Animator " + _bossAnim + " doesn't have the parameter: " + tempHandle);
        }
    }

    private void SweepStart(string animationHandle)
    {
        // Same check-and-pulse pattern, using the "Sweep_" prefix.
        animationHandle = "Sweep_" + animationHandle;
        if (_bossAnim.HasParameterOfType(animationHandle, AnimatorControllerParameterType.Bool))
        {
            _bossAnim.SetBool(animationHandle, true);
            StartCoroutine(DisableState(_bossAnim, animationHandle));
        }
        else
        {
            Debug.LogError("Animator " + _bossAnim + " doesn't have the parameter: " + animationHandle);
        }
    }

    private void ChangeGameState(GameStates state)
    {
        // Clears the flag for whatever GM.GameState holds when the event arrives: Menu when
        // leaving MainMenu, IntroSequence when leaving Intro.
        switch (GM.GameState)
        {
            case GameStates.MainMenu:
                _bossAnim.SetBool("Menu", false);
                break;
            case GameStates.Intro:
                _bossAnim.SetBool("IntroSequence", false);
                break;
        }

        // Only Intro sets a flag on entry; entering MainMenu sets nothing here.
        switch (state)
        {
            case GameStates.MainMenu:
                break;
            case GameStates.Intro:
                _bossAnim.SetBool("IntroSequence", true);
                break;
        }
    }

    /// <summary>
    /// Each call starts an independent timer, and none is cancelled. For example, two pulses of one
    /// parameter 0.05 s apart both end when the first timer fires at 0.1 s, only 0.05 s after the
    /// second.
    /// </summary>
    private IEnumerator DisableState(Animator anim, string parameter, float time = 0.1f)
    {
        yield return new WaitForSeconds(time);
        anim.SetBool(parameter, false);
    }
}
