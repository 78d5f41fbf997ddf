/*
 * Plays menu music as a three-clip sequence and plays one-shot clips on game state changes and
 * achievements, through events registered while enabled. _currentMenuLoop holds the stage: 0 is
 * the start clip, 1 the looping middle clip, 2 the end clip and 3 finished. Update advances the
 * stage when the source stops, and an Intro state either cuts the music short or lets the loop run
 * out.
 */
using UnityEngine;

/// <summary>
/// Settings for one sound category: a source, a type that ChangeSoundVolume passes to the volume
/// lookup, candidate clips, a base volume and a pitch range.
/// </summary>
[System.Serializable]
public class AudioSettings
{
    public AudioSource source;
    public SoundTypes type;

    public AudioClip[] sounds;
    public float volume = 1.0F;
    public Vector2 pitchRange = new Vector2(1f, 1f);
    public bool use3dLinearRollOff;
}

public class OverallSoundManager : MonoBehaviour
{
    public AudioSettings AchievementsSettings;
    private int _currentMenuLoop = 3;
    private GameManager GM;
    public AudioSettings WinSettings;
    public AudioSettings LoseSettings;
    public AudioSettings MenuSettings;

    void Awake()
    {
        GM = GameManager.Instance;

        if (MenuSettings.source == null)
            Debug.LogWarning("OverallSoundManager::MenuSettings -> No Audio Source assigned.");
        // Start and Update index sounds 0, 1 and 2 in turn.
        if (MenuSettings.sounds.Length != 3)
            Debug.LogWarning("OverallSoundManager::MenuSettings -> Menu needs 3 sounds (start, mid and end)");
    }
    void Start()
    {
        // Replaces the field's initial 3, which would otherwise mark the sequence as already
        // finished.
        _currentMenuLoop = 0;
        Common.SetupAudioSource(MenuSettings);
        MenuSettings.source.clip = MenuSettings.sounds[_currentMenuLoop];
        MenuSettings.source.loop = false;
        MenuSettings.source.Play();
    }

    void OnEnable()
    {
        EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
        EventManager<string>.AddEvent("SetAchievement", AchievementGet);
        EventManager.AddEvent("ChangeSoundVolume", ChangeSoundVolume);
       
    }

    void OnDisable()
    {
        EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
        EventManager<string>.RemoveEvent("SetAchievement", AchievementGet);
        EventManager.RemoveEvent("ChangeSoundVolume", ChangeSoundVolume);
    }

    void Update()
    {
        //If soundloop is not playing, then
        if (!MenuSettings.source.isPlaying && _currentMenuLoop == 0)
        {
            // The start clip is done, so the middle clip starts and loops until something clears
            // loop.
            MenuSettings.source.clip = MenuSettings.sounds[++_currentMenuLoop];
            MenuSettings.source.loop = true;
            MenuSettings.source.Play();
        }

        // A looping source keeps playing, so this stage is reached only once loop is cleared, as
        // an Intro state does, and the clip ends. The end clip then plays once.
        if (!MenuSettings.source.isPlaying && _currentMenuLoop == 1)
        {
            MenuSettings.source.clip = MenuSettings.sounds[++_currentMenuLoop];
            MenuSettings.source.loop = false;
            MenuSettings.source.Play();
        }

        // Once the end clip finishes, this event fires once and the sequence is over.
        if (!MenuSettings.source.isPlaying && _currentMenuLoop == 2)
        {
            _currentMenuLoop = 3;
            EventManager.Invoke("MenuMusicStopped");
        }
    }

    //Events
    void ChangeGameState(GameStates state)
    {
        switch (state)
        {
            case GameStates.Intro:
                // On the start clip, the music stops at once and is reported as stopped. On the
                // loop, the current pass finishes and Update then moves on to the end clip.
                if (_currentMenuLoop == 0)
                {
                    MenuSettings.source.Stop();
                    _currentMenuLoop = 3;
                    EventManager.Invoke("MenuMusicStopped");
                }
                else if (_currentMenuLoop == 1)
                {
                    MenuSettings.source.loop = false;
                }
                break;
            case GameStates.GameOver:
                Common.PlayClipAt(LoseSettings, transform.root.position);
                break;
            case GameStates.GameWin:
                Common.PlayClipAt(WinSettings, transform.root.position);
                break;
        }
    }

    void AchievementGet(string s)
    {
        // Achievement sounds play only while the game is playing.
        if (GM.IsPlaying())
        {
            Common.PlayClipAt(AchievementsSettings, transform.root.position);
        }
    }

    void ChangeSoundVolume()
    {
        MenuSettings.source.volume = Common.GetSoundVolumeFor(MenuSettings.type) * MenuSettings.volume;
    }

}
