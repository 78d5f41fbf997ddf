/*
 * Tracks four one-time achievements and stores each as a PlayerPrefs integer, where 1 means
 * unlocked. Start loads the flags, and Update checks the two timed conditions each frame.
 * EventManager handlers registered in OnEnable supply game facts such as level start, bullets
 * left, boss damage and loss. Every unlock raises "SetAchievement" with the achievement's name,
 * then raises "SetTime", writes the key and sets the flag, so it fires only once per session.
 */
using UnityEngine;

public class Achievements : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by Instance.
    /// </summary>
    private static Achievements instance;

    private bool _youBeatTheBoss;
    private bool _blitzKrieg;
    private bool _youAreBoring;
    private bool _doYouEvenPlay;
    private float _timeNotShot;
    private bool _gameStarted;
    /// <summary>
    /// Starts at 10, so Blitzkrieg cannot fire before a "SetBullet" event reports a count.
    /// </summary>
    private int _amountOfBullets = 10;
    private float _timeOfLevel;
    private bool _bossTookDamage;

    public static Achievements Instance
    {
        get
        {
            if (instance == null)
            {
                // Prefers a component already in the scene; a new one is created only when none is
                // found.
                instance = FindObjectOfType<Achievements>();

                if (instance == null)
                {
                    // HideAndDontSave keeps the created object out of the hierarchy and out of
                    // saved scenes.
                    GameObject container = new GameObject {hideFlags = HideFlags.HideAndDontSave};
                    instance = container.AddComponent<Achievements>();
                }
            }

            return instance;
        }
    }

    private void Start()
    {
        _youBeatTheBoss = LoadAchievement("You beat the boss");
        _blitzKrieg = LoadAchievement("Blitzkrieg");
        _youAreBoring = LoadAchievement("You're boring");
        _doYouEvenPlay = LoadAchievement("Do you even play?");
    }

    /// <summary>
    /// Missing keys default to 0, so an achievement never saved reads as locked.
    /// </summary>
    private bool LoadAchievement(string line)
    {
        return PlayerPrefs.GetInt(line, 0) == 1;
    }

    private void Update()
    {
        if (!_youAreBoring)
        {
            // Counts up until "ResetTime" zeroes it; for example, 30.01 seconds without a reset
            // unlocks "You're boring".
            _timeNotShot += Time.deltaTime;
            if (_timeNotShot > 30)
            {
                EventManager<string>.Invoke("SetAchievement", "You're boring");
                EventManager.Invoke("SetTime");
                PlayerPrefs.SetInt("You're boring", 1);
                _youAreBoring = true;
            }
        }

        if (!_blitzKrieg)
        {
            // The Blitzkrieg check runs only while under 10 seconds of the level have passed. Once
            // _timeOfLevel reaches 10 it stops growing, so the check stays off until GameStarted
            // sets it back to 0. Example: a "SetBullet" of 0 at 8 s unlocks, but one at 10.5 s
            // does not.
            if (_timeOfLevel < 10)
            {
                // The clock does not advance before GameStarted, so a count of 0 reported then
                // still unlocks.
                if (_gameStarted)
                {
                    _timeOfLevel += Time.deltaTime;
                }
                if (_amountOfBullets == 0)
                {
                    EventManager<string>.Invoke("SetAchievement", "Blitzkrieg");
                    EventManager.Invoke("SetTime");
                    PlayerPrefs.SetInt("Blitzkrieg", 1);
                    _blitzKrieg = true;
                }
            }
        }
    }

    /// <summary>
    /// Handlers exist only while enabled, so events raised while this object is disabled are
    /// missed.
    /// </summary>
    private void OnEnable()
    {
        EventManager.AddEvent("BossBeaten", BossBeaten);
        EventManager.AddEvent("ResetTime", ResetTime);
        EventManager.AddEvent("GameStarted", GameStarted);
        EventManager<int>.AddEvent("SetBullet", SetBullet);
        EventManager.AddEvent("LostGame", LostGame);
        EventManager.AddEvent("BossTookDamage", BossTookDamage);
    }

    private void OnDisable()
    {
        EventManager.RemoveEvent("BossBeaten", BossBeaten);
        EventManager.RemoveEvent("ResetTime", ResetTime);
        EventManager.RemoveEvent("GameStarted", GameStarted);
        EventManager<int>.RemoveEvent("SetBullet", SetBullet);
        EventManager.RemoveEvent("LostGame", LostGame);
        EventManager.RemoveEvent("BossTookDamage", BossTookDamage);
    }

    public void BossBeaten()
    {
        if (!_youBeatTheBoss)
        {
            EventManager<string>.Invoke("SetAchievement", "You beat the boss");
            EventManager.Invoke("SetTime");
            PlayerPrefs.SetInt("You beat the boss", 1);
            _youBeatTheBoss = true;
        }
    }

    public void ResetTime()
    {
        _timeNotShot = 0;
    }

    public void GameStarted()
    {
        _gameStarted = true;
        _timeOfLevel = 0;
        // Clearing the damage flag makes "Do you even play?" judge only the current attempt.
        _bossTookDamage = false;
    }

    public void SetBullet(int bullets)
    {
        _amountOfBullets = bullets;
    }

    public void LostGame()
    {
        // Unlocks only if no "BossTookDamage" arrived since the last GameStarted, or since load if
        // the game never started.
        if (!_bossTookDamage && !_doYouEvenPlay)
        {
            EventManager<string>.Invoke("SetAchievement", "Do you even play?");
            EventManager.Invoke("SetTime");
            PlayerPrefs.SetInt("Do you even play?", 1);
            _doYouEvenPlay = true;
        }
    }

    public void BossTookDamage()
    {
        _bossTookDamage = true;
    }
}
