/*
 * Plays a racer's sounds from the per-player state, fire and hit events, and makes the running
 * loop follow the racer's forward speed. Start moves the event handlers to the racer's number and
 * saves the running source's full levels, which Update scales each frame. State changes fade the
 * running loop in and out with coroutines and start or stop the sliding sounds. Pausing pauses the
 * running loop, and a volume change replaces its saved full level.
 */
using UnityEngine;
using System.Collections;

public class PlayerSoundManager : MonoBehaviour
{
    public AudioSettings RunningSettings;
    public AudioSettings ThrowingSettings;
    public AudioSettings SlidingStartSettings;
    public AudioSettings SlidingAlongSettings;
    public AudioSettings HitObjectSettings;
    public AudioSettings DieSettings;
    
    private GameManager GM;

    private int _playerNumber;
    private PlayerBehaviour PB;
    private PlayerMovement PM;

    private float _runningPitch = 1;
    private float _runningVolume = 1;

    void Awake()
    {
        GM = GameManager.Instance;
        PB = GetComponent<PlayerBehaviour>();
        PM = GetComponent<PlayerMovement>();
    }
    void Start()
    {
        // Volume and pitch set on the running source are kept as the full-speed levels, and the
        // loop starts muted. The handlers added in OnEnable move to the racer's number.
        OnDisable();
        _playerNumber = PB.PlayerNumber;
        OnEnable();
        _runningPitch = RunningSettings.source.pitch;
        _runningVolume = RunningSettings.source.volume;
        RunningSettings.source.volume = 0;
    }
    void OnEnable()
    {
        // On first enable _playerNumber is still 0; Start keys these events to the racer's number.
        EventManager<PlayerStates>.AddEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.AddEvent("PlayerFire" + _playerNumber, PlayerFire);
        EventManager.AddEvent("PlayerHitObject" + _playerNumber, PlayerHitObject);
        EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
        EventManager.AddEvent("ChangeSoundVolume", ChangeSoundVolume);
    }

    void OnDisable()
    {
        EventManager<PlayerStates>.RemoveEvent("PlayerState" + _playerNumber, ChangePlayerState);
        EventManager.RemoveEvent("PlayerFire" + _playerNumber, PlayerFire);
        EventManager.RemoveEvent("PlayerHitObject" + _playerNumber, PlayerHitObject);
        EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
        EventManager.RemoveEvent("ChangeSoundVolume", ChangeSoundVolume);
    }

    void Update()
    {
        // Pitch and volume scale with forward speed over RunningSpeed; e.g. 30 over 20 raises both
        // by half, and moving backward gives negative values. The volume follows only while
        // running, so the fades on leaving and entering that state hold.
        float forwardSpeed = PM.GetForwardVelocity().z / PM.RunningSpeed;
        RunningSettings.source.pitch = _runningPitch * forwardSpeed;
        if (PB.PlayerState == PlayerStates.Running)
            RunningSettings.source.volume = _runningVolume * forwardSpeed;
    }

    private void ChangePlayerState(PlayerStates state)
    {
        // The first switch ends the sound of the state being left, the second starts the sound of
        // the new one; leaving Running fades the loop out over a second.
        switch (PB.PlayerState)
        {
            case PlayerStates.Running:
                StartCoroutine(FadeOut(RunningSettings.source, 1f));
                break;
            case PlayerStates.Crouching:
                SlidingAlongSettings.source.Stop();
                break;
            default:
                break;
        }
        switch (state)
        {
            case PlayerStates.Running:
                // Fades in to the saved full-speed level; after it, Update keeps the volume
                // following the speed while Running.
                StartCoroutine(FadeIn(RunningSettings.source, 1f, _runningVolume));
                break;
            case PlayerStates.Crouching:
                Common.PlayClipAt(SlidingStartSettings, transform.position);
                Common.PlayClipAt(SlidingAlongSettings, Vector3.zero);
                break;
            case PlayerStates.Dead:
                Common.PlayClipAt(DieSettings, transform.position);
                break;
            default:
                break;
        }
    }
    private void PlayerFire()
    {
        Common.PlayClipAt(ThrowingSettings, Vector3.zero);
    }
    private void PlayerHitObject()
    {
        Common.PlayClipAt(HitObjectSettings, transform.position);
    }
    private void ChangeGameState(GameStates state)
    {
        // Leaving the pause menu resumes the running loop, and entering it pauses the loop.
        switch (GM.GameState)
        {
            case GameStates.PauzeMenu:
                RunningSettings.source.UnPause();
                break;
            default:
                break;
        }
        switch (state)
        {
            case GameStates.PauzeMenu:
                RunningSettings.source.Pause();
                break;
            default:
                break;
        }
    }
    void ChangeSoundVolume()
    {
        Common.SetupAudioSource(RunningSettings);
        // The new level is the full-speed volume that Update scales.
        _runningVolume = RunningSettings.source.volume;
    }

    IEnumerator FadeOut(AudioSource source, float duration)
    {
        float v = source.volume;
        // Volume drops by deltaTime / duration per frame, so from 0.8 over one second it reaches
        // zero after about 0.8 seconds; the final line sets exactly 0 since the loop ends on a
        // negative value.
        while (v > 0f)
        {
            source.volume = v;
            yield return null;
            v -= Time.deltaTime / duration;
        }
        source.volume = 0f;
    }
    IEnumerator FadeIn(AudioSource source, float duration, float volume)
    {
        float v = 0f;
        // Volume rises by deltaTime / duration per frame until it passes the target, and then it
        // is set to exactly the target.
        while (v <= volume)
        {
            source.volume = v;
            yield return null;
            v += Time.deltaTime / duration;
        }
        source.volume = volume;
    }
}
