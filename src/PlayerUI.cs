/*
 * Drives the game's HUD, menus and screen overlays from GameManager state and from named
 * EventManager events. Awake caches the GameManager and text and image components, OnEnable
 * subscribes the handlers, and Update refreshes the boss health bar, ammo counters, crosshairs and
 * distance during play while animating the border overlay for confusion and ghost effects.
 * ChangeGameState runs an exit action for the state GM still reports and then an entry action for
 * the new state; these actions toggle menus, cursor and HUD. Overlay, caution and instruction
 * timers are coroutines started by string name, so later calls can cancel them by that name before
 * restarting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

public class PlayerUI : MonoBehaviour
{
    [Header("Settings")]
    public bool CrosshairFollowsPlayer = true;
    /// <summary>
    /// When true, the cursor is locked on game start and on continue, and freed again in
    /// EventEndGame.
    /// </summary>
    public bool LockMouse = false;

    [Header("Menus")]
    public GameObject MainMenu;
    public GameObject PauzeMenu;
    public GameObject MenuInstructions;
    public GameObject MenuSettings;
    public GameObject MenuCredits;

    [Header("HUD Elements")]
    public GameObject HUD;
    public GameObject[] PlayerHUDArr;
    public RectTransform HealthBar;
    /// <summary>
    /// Full bar width read once in Awake; ProcessHealthBar scales this by the displayed health
    /// fraction.
    /// </summary>
    private float healthBarMax;
    public Text[] ProjectileCounterArr;
    public Text[] MineCounterArr;
    public RectTransform[] AimSymbols;
    public Text DistanceCounter;

    [Header("Texts")]
    public GameObject Achievement;
    public GameObject BigText;
    private Text _bigText;
    public GameObject CautionText;
    private Text _cautionText;
    public GameObject MenuHighScores;
    public GameObject HighScores;
    /// <summary>
    /// Displayed fraction, eased each frame toward TargetBossHealthPercentage so the bar slides
    /// instead of jumping.
    /// </summary>
    float BossHealthPercentage;
    float TargetBossHealthPercentage;

    public GameObject HUD_Instruction;
    private Text _hudInstructions;

    [Header("Overlay")]
    public GameObject BorderOverlay;
    private Image _borderOverlayImage;
    public Color EnrageColor = Color.red;
    public Color GhostColor = Color.white;
    public Color ConfusedColor = Color.magenta;
    public float OverlayOpacity = 0.5f;
    /// <summary>
    /// While set, Update re-tints the overlay every frame; the ghost flag below does the same for
    /// its alpha.
    /// </summary>
    private bool _isConfused = false;
    private bool _isGhost = false;

    private GameManager GM;

    #region Build-in Unity Functions
    /// <summary>
    /// Unity calls Awake before OnEnable, so every reference the event handlers use is cached
    /// before they are subscribed.
    /// </summary>
    void Awake()
    {
        // Get the GameManager instance
        GM = GameManager.Instance;
        // Set a reference to the camera
        GM.SetCamera(transform.parent.gameObject);

        // Set the variables
        healthBarMax = HealthBar.rect.width;
        _bigText = BigText.GetComponent<Text>();
        _cautionText = CautionText.GetComponent<Text>();
        _hudInstructions = HUD_Instruction.GetComponent<Text>();
        _borderOverlayImage = BorderOverlay.GetComponent<Image>();
    }

    void Start()
    {
        // Fills the counters once, since Update only refreshes them during play.
        ProcessProjectileCount();

        Cursor.lockState = CursorLockMode.None;  //frees the cursor
        // The HUD stays hidden until SetupHUD runs when play begins.
        DisableHUD();
    }

    /// <summary>
    /// virginSetup is true when play starts from Intro and false when resuming from pause, so
    /// aiming points are reset only at a fresh start.
    /// </summary>
    void SetupHUD(bool virginSetup)
    {
        HUD.SetActive(true);
        // In any other state only the HUD root is activated and the per-player panels are left as
        // they were.
        switch (GM.GameState)
        {
            case GameStates.OnePlayer:
                {
                    SetupPlayerOneHUD(virginSetup);
                }
                break;
            case GameStates.TwoPlayer:
                {
                    SetupPlayerTwoHUD(virginSetup);
                }
                break;
        }
    }

    void DisableHUD()
    {
        HUD.SetActive(false);
    }

    void SetupPlayerOneHUD(bool virginSetup)
    {
        // On the first setup, set the AimingPoint at the center
        if (virginSetup)
        {
            // Halving the pixel size and dividing by scaleFactor gives the centre in canvas units,
            // e.g. 1920x1080 at scale 1.5 gives (640, 360).
            GM.GetPlayer(0).behaviour.AimingPoint = GM.Cam.canvas.pixelRect.size / (GM.Cam.canvas.scaleFactor * 2f);
        }
        PlayerHUDArr[0].SetActive(true);
        PlayerHUDArr[1].SetActive(false);
    }

    void SetupPlayerTwoHUD(bool virginSetup)
    {
        // On the first setup, set the AimingPoint at the proper positions
        if (virginSetup)
        {
            // Each player starts 100 screen pixels either side of centre; at 1920x1080 and scale 1
            // player one aims at (1060, 540) and player two at (860, 540).
            GM.GetPlayer(0).behaviour.AimingPoint = (GM.Cam.canvas.pixelRect.size / 2f + new Vector2(100f, 0f)) / GM.Cam.canvas.scaleFactor;
            GM.GetPlayer(1).behaviour.AimingPoint = (GM.Cam.canvas.pixelRect.size / 2f + new Vector2(-100, 0)) / GM.Cam.canvas.scaleFactor;
        }
        PlayerHUDArr[0].SetActive(true);
        PlayerHUDArr[1].SetActive(true);
    }

    /// <summary>
    /// Keys append player index 0 or 1, e.g. "PlayerStartConfused0"; both players share one handler
    /// each, so the overlay does not say which player is affected.
    /// </summary>
    void OnEnable()
    {
        // Player status events
        EventManager.AddEvent("PlayerStartConfused" + 0, new StandardEvent(EventStartConfused));
        EventManager.AddEvent("PlayerEndConfused" + 0, new StandardEvent(EventEndConfused));
        EventManager.AddEvent("PlayerStartConfused" + 1, new StandardEvent(EventStartConfused));
        EventManager.AddEvent("PlayerEndConfused" + 1, new StandardEvent(EventEndConfused));
        EventManager.AddEvent("GhostMode" + 0, new StandardEvent(EventStartGhost));
        EventManager.AddEvent("PlayerEndGhost" + 0, new StandardEvent(EventEndGhost));
        EventManager.AddEvent("GhostMode" + 1, new StandardEvent(EventStartGhost));
        EventManager.AddEvent("PlayerEndGhost" + 1, new StandardEvent(EventEndGhost));
        EventManager.AddEvent("ExtraTreesap" + 0, new StandardEvent(EventExtraTreesap));
        EventManager.AddEvent("ExtraTreesap" + 1, new StandardEvent(EventExtraTreesap));
        EventManager.AddEvent("ExtraNuts" + 0, new StandardEvent(EventExtraNuts));
        EventManager.AddEvent("ExtraNuts" + 1, new StandardEvent(EventExtraNuts));
        EventManager<BossSpeedStates>.AddEvent("BossSpeed", new StandardEvent<BossSpeedStates>(ChangeBossSpeed));

        // Game status events
        EventManager<GameStates>.AddEvent("GameState", new StandardEvent<GameStates>(ChangeGameState));

        // Achievement events
        EventManager<string>.AddEvent("SetAchievement", new StandardEvent<string>(SetAchievement));

        // Win events
        EventManager.AddEvent("ShowGameWin", new StandardEvent(EventShowGameWin));
        EventManager.AddEvent("ShowGameLose", new StandardEvent(EventShowGameLose));
    }

    /// <summary>
    /// Each removal builds a new delegate with the same key and handler as in OnEnable, so the two
    /// lists must be kept in step.
    /// </summary>
    void OnDisable()
    {
        // Player status events
        EventManager.RemoveEvent("PlayerStartConfused" + 0, new StandardEvent(EventStartConfused));
        EventManager.RemoveEvent("PlayerEndConfused" + 0, new StandardEvent(EventEndConfused));
        EventManager.RemoveEvent("PlayerStartConfused" + 1, new StandardEvent(EventStartConfused));
        EventManager.RemoveEvent("PlayerEndConfused" + 1, new StandardEvent(EventEndConfused));
        EventManager.RemoveEvent("GhostMode" + 0, new StandardEvent(EventStartGhost));
        EventManager.RemoveEvent("PlayerEndGhost" + 0, new StandardEvent(EventEndGhost));
        EventManager.RemoveEvent("GhostMode" + 1, new StandardEvent(EventStartGhost));
        EventManager.RemoveEvent("PlayerEndGhost" + 1, new StandardEvent(EventEndGhost));
        EventManager.RemoveEvent("ExtraTreesap" + 0, new StandardEvent(EventExtraTreesap));
        EventManager.RemoveEvent("ExtraTreesap" + 1, new StandardEvent(EventExtraTreesap));
        EventManager.RemoveEvent("ExtraNuts" + 0, new StandardEvent(EventExtraNuts));
        EventManager.RemoveEvent("ExtraNuts" + 1, new StandardEvent(EventExtraNuts));
        EventManager<BossSpeedStates>.RemoveEvent("BossSpeed", new StandardEvent<BossSpeedStates>(ChangeBossSpeed));

        // Game status events
        EventManager<GameStates>.RemoveEvent("GameState", new StandardEvent<GameStates>(ChangeGameState));


        // Achievement events
        EventManager<string>.RemoveEvent("SetAchievement", new StandardEvent<string>(SetAchievement));

        // Win events
        EventManager.RemoveEvent("ShowGameWin", new StandardEvent(EventShowGameWin));
        EventManager.RemoveEvent("ShowGameLose", new StandardEvent(EventShowGameLose));
    }

    void Update()
    {
        // HUD values are refreshed and the pause key is read only while GM reports in-game and not
        // Intro.
        if (GM.IsInGame() && GM.GameState != GameStates.Intro)
        {
            ProcessHealthBar();
            ProcessProjectileCount();
            ProcessAimingPosition();
            ProcessDistanceCounter();

            if (Input.GetButtonDown("PauzeGame"))
            {
                GM.GameState = GameStates.PauzeMenu;
            }
        }

        // Only RGB is randomised; alpha is kept so the fade coroutines still control opacity.
        if (_isConfused)
        {
            Color newColor = _borderOverlayImage.color;
            newColor.r = Random.Range(0f, 1f);
            newColor.g = Random.Range(0f, 1f);
            newColor.b = Random.Range(0f, 1f);
            _borderOverlayImage.color = newColor;
        }

        // Alpha swings between 0 and 1 over about 6.28 s, starting at 0.5, and ignores the
        // OverlayOpacity cap while the flag is set.
        if (_isGhost)
        {
            Color newColor = _borderOverlayImage.color;
            newColor.a = (Mathf.Sin(Time.timeSinceLevelLoad) + 1) * 0.5f;
            _borderOverlayImage.color = newColor;
        }
    }
    #endregion

    #region Functions

    /// <summary>
    /// Builds ten newline-separated lines. If PlayerPrefs key "1" is missing or holds 1, ten zeros
    /// are shown; otherwise keys "1" to "10" are read, with a missing key shown as 0.
    /// </summary>
    void LoadHighScores()
    {
        string scores = string.Empty;
        if (PlayerPrefs.GetInt("1", 1) == 1)
        {
            for (int i = 0; i < 10; i++)
            {
                scores += 0 + "\n";
            }
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                string PrefsName = string.Empty;
                PrefsName += (i + 1);
                scores += PlayerPrefs.GetInt(PrefsName) + "\n";
            }
        }

        HighScores.GetComponent<Text>().text = scores;
    }

    void ProcessHealthBar()
    {
        // Calculate percenage of health left
        if (GM.GameState == GameStates.GameWin)
        {
            // On a win the target is zero, so the bar drains to empty.
            TargetBossHealthPercentage = 0f;
        }
        else
        {
            // Clamp01 keeps the target within 0 to 1 even if health drops below zero or rises
            // above the maximum.
            TargetBossHealthPercentage = Mathf.Clamp01(GM.Boss.behaviour.Health / GM.Boss.behaviour.MaxHealth);
        }
        // A lerp factor of twice deltaTime closes about a third of the gap every sixth of a
        // second; easing from 1.0 toward 0.5 at 60 fps reaches about 0.68 after half a second.
        BossHealthPercentage = Mathf.Lerp(BossHealthPercentage, TargetBossHealthPercentage, Time.deltaTime * 2f);

        // Update the bar
        if (BossHealthPercentage >= 0)
        {
            // Width is fraction times full width with height kept, e.g. 0.25 of a 400-wide bar
            // gives 100.
            HealthBar.sizeDelta = new Vector2(BossHealthPercentage * healthBarMax, HealthBar.rect.height);
        }
    }

    /// <summary>
    /// Players are paired with the counter arrays by position, and the loop stops at the first null
    /// entry, so in one-player games the second pair of counters keeps its old text.
    /// </summary>
    void ProcessProjectileCount()
    {
        int index = 0;
        foreach (PlayerInfo player in GM.GetPlayers())
        {
            if (player == null)
            {
                break;
            }
            int noOfNuts = player.behaviour.AmountOfNuts;
            int noOfTreeSap = player.behaviour.AmountOfTreeSap;

            string noOfnutsText = string.Empty;
            string noOfTreeSapText = string.Empty;

            // Pretty text
            if (noOfNuts < 10)
            {
                noOfnutsText += 0;
            }

            if (noOfTreeSap < 10)
            {
                noOfTreeSapText += 0;
            }

            noOfnutsText += noOfNuts;
            noOfTreeSapText += noOfTreeSap;

            ProjectileCounterArr[index].text = noOfnutsText;
            MineCounterArr[index].text = noOfTreeSapText;
            index++;
        }
    }

    /// <summary>
    /// The stored AimingPoint is left unchanged; only the drawn symbol moves. With follow on, a
    /// player at screen x 1160 on a 1920-wide canvas at scale 1 adds 200 to x.
    /// </summary>
    void ProcessAimingPosition()
    {
        Vector2 position = GM.GetPlayer(0).behaviour.AimingPoint;
        if (CrosshairFollowsPlayer)
        {
            position.x += (GM.Cam.camera.WorldToScreenPoint(GM.GetPlayer(0).transform.position).x - GM.Cam.canvas.pixelRect.size.x / 2f)/GM.Cam.canvas.scaleFactor;
        }
        AimSymbols[0].anchoredPosition = position;

        // The second crosshair is only updated in two-player games.
        if (GM.GameState == GameStates.TwoPlayer)
        {
            position = GM.GetPlayer(1).behaviour.AimingPoint;
            if(CrosshairFollowsPlayer)
            {
                position.x += (GM.Cam.camera.WorldToScreenPoint(GM.GetPlayer(1).transform.position).x - GM.Cam.canvas.pixelRect.size.x / 2f) / GM.Cam.canvas.scaleFactor;
            }
            AimSymbols[1].anchoredPosition = position;
        }
    }

    void ProcessDistanceCounter()
    {
        // The cast truncates, so 12.9 shows as "12".
        int distance = (int)GM.DistanceTravelled;
        DistanceCounter.text = string.Empty + distance;
    }
    #endregion
    #region Event
    /// <summary>
    /// A fade time of -1 keeps the overlay up until the matching end event.
    /// </summary>
    void EventStartConfused()
    {
        _isConfused = true;
        ShowOverlay(ConfusedColor, -1f);
        ShowInstructions("Reversed controls!", 1f);
    }
    void EventEndConfused()
    {
        _isConfused = false;
        // With the flag cleared, Update stops re-tinting; restoring the base colour first lets the
        // fade-out run on magenta rather than the last random tint.
        _borderOverlayImage.color = ConfusedColor;
        DisableOverlay();
        ShowInstructions("Normal controls!", 1f);

    }

    void EventStartGhost()
    {
        _isGhost = true;
        ShowOverlay(GhostColor, -1f);
        ShowInstructions("GHOOOoossst!", 1f);
    }
    void EventEndGhost()
    {
        _isGhost = false;
        // Replaces the pulsing alpha with GhostColor before the fade-out takes over.
        _borderOverlayImage.color = GhostColor;
        DisableOverlay();
    }

    void EventExtraTreesap()
    {
        ShowInstructions("Extra Treesap", 1f);
    }

    void EventExtraNuts()
    {
        ShowInstructions("Extra Pew Pew!", 1f);
    }

    void ChangeGameState(GameStates state)
    {
        // Leaving states
        switch (GM.GameState)
        {
            case GameStates.MainMenu:
                Cursor.visible = false;
                MainMenu.SetActive(false);
                break;

            case GameStates.PauzeMenu:
                Cursor.visible = false;
                PauzeMenu.SetActive(false);
                // Resuming re-shows the HUD through EventContinueGame without resetting the aiming
                // points.
                EventContinueGame();
                break;

            case GameStates.Intro:
                // Leaving Intro is where play actually begins, with a full HUD setup.
                EventStartGame();
                break;

            case GameStates.OnePlayer:
                // This runs for any exit from play, including entering the pause menu, so the
                // overlay is cleared at once and the cursor freed.
                EventEndGame();
                break;

            case GameStates.TwoPlayer:
                EventEndGame();
                break;

            case GameStates.GameOver:
                break;

            case GameStates.GameWin:
                break;
        }

        // Entering states
        switch (state)
        {
            case GameStates.MainMenu:
                Cursor.visible = true;
                MainMenu.SetActive(true);
                DisableHUD();
                break;

            case GameStates.PauzeMenu:
                Cursor.visible = true;
                PauzeMenu.SetActive(true);
                // Selecting by child name gives keyboard and controller navigation a starting
                // button; renaming "Button - Continue" breaks this lookup.
                EventSystem.current.SetSelectedGameObject(PauzeMenu.transform.FindChild("Button - Continue").gameObject);
                DisableHUD();
                break;

            case GameStates.Intro:
                DisableHUD();
                break;

            case GameStates.OnePlayer:
                break;

            case GameStates.TwoPlayer:
                break;

            // Entering GameOver or GameWin shows the same big text that the separate ShowGameLose
            // and ShowGameWin events show.
            case GameStates.GameOver:
                EventShowGameLose();
                break;

            case GameStates.GameWin:
                EventShowGameWin();
                break;
        }
    }

    void EventStartGame()
    {
        if (LockMouse)
        {
            Cursor.lockState = CursorLockMode.Locked; //locks the cursor to the middle of the screen
        }
        BigText.SetActive(false);
        // The string name passes virginSetup as the coroutine argument.
        StartCoroutine("WaitAndSetupPlayers", true); //I call this method because it takes 1 frame for the Cam to grab the players
    }

    void EventContinueGame()
    {
        if (LockMouse)
        {
            Cursor.lockState = CursorLockMode.Locked; //locks the cursor to the middle of the screen
        }
        StartCoroutine("WaitAndSetupPlayers", false); //I call this method because it takes 1 frame for the Cam to grab the players
    }

    // I call this method because it takes until the next frame for the camera to grab the players
    IEnumerator WaitAndSetupPlayers(bool virginSetup)
    {
        // The wait is 0.02 s, about one frame at 50 fps.
        yield return new WaitForSeconds(0.02f);
        SetupHUD(virginSetup);
    }

    void EventEndGame()
    {
        // Immediate mode stops all overlay coroutines and hides the overlay in the same frame.
        DisableOverlay(true);
        Cursor.visible = true;
        if (LockMouse)
        {
            Cursor.lockState = CursorLockMode.None; //frees the cursor
        }
    }

    void EventShowGameWin()
    {
        _bigText.text = "YOU WON!";
        BigText.SetActive(true);
    }

    void EventShowGameLose()
    {
        _bigText.text = "YOU LOST!";
        BigText.SetActive(true);
    }

    /// <summary>
    /// The boss's current SpeedState is treated as the old state. Leaving Enrage fades the overlay;
    /// entering Enrage shows the caution text for one second and keeps the overlay up.
    /// </summary>
    void ChangeBossSpeed(BossSpeedStates state)
    {
        switch (GM.Boss.behaviour.SpeedState)
        {
            case BossSpeedStates.Enrage:
                DisableOverlay();
                break;
        }
        switch (state)
        {
            case BossSpeedStates.Enrage:
                _cautionText.text = "ENRAGE!";
                CautionText.SetActive(true);
                StartCoroutine("DisableCautionText", 1);

                ShowOverlay(EnrageColor, -1);
                break;
        }
    }

    IEnumerator DisableCautionText(float time)
    {
        yield return new WaitForSeconds(time);
        CautionText.SetActive(false);
    }
    #endregion

    #region Instructions
    /// <summary>
    /// Stopping the pending hide first gives each new message its full duration; a second message
    /// 0.5 s after the first still stays a whole second.
    /// </summary>
    void ShowInstructions(string text, float duration)
    {
        StopCoroutine("DisableInstructionText");
        _hudInstructions.text = text;
        HUD_Instruction.SetActive(true);
        StartCoroutine("DisableInstructionText", duration);
    }

    /// <summary>
    /// The countdown subtracts scaled deltaTime after each frame and hides the text once the timer
    /// goes below zero.
    /// </summary>
    IEnumerator DisableInstructionText(float time)
    {
        float timer = time;
        while (timer >= 0f)
        {
            yield return null;
            timer -= Time.deltaTime;
        }

        HUD_Instruction.SetActive(false);
    }
    #endregion

    #region Overlay
    /// <summary>
    /// If an overlay is already visible, it fades out over 0.3 s and WaitAndShowOverlay calls
    /// ShowOverlay again once it is inactive. That second call uses the default fade time, so an
    /// overlay swapped in this way stays up until disabled.
    /// </summary>
    void ShowOverlay(Color color, float fadeOutTime = -1)
    {
        if (BorderOverlay.activeSelf)
        {
            StopCoroutine("OverlayFadeIn");
            StopCoroutine("OverlayFadeOut");
            StopCoroutine("WaitAndShowOverlay");
            StartCoroutine("OverlayFadeOut", 0.3f);
            StartCoroutine("WaitAndShowOverlay", color);
        }
        else
        {
            // The colour is set before the fade-in so it starts in the new hue; the fade-in then
            // zeroes alpha.
            _borderOverlayImage.color = color;
            StopCoroutine("OverlayFadeIn");
            StopCoroutine("OverlayFadeOut");
            StopCoroutine("WaitAndShowOverlay");
            StartCoroutine("OverlayFadeIn", 1f);
            if (fadeOutTime > 0)
            {
                // Only a positive time schedules a fade-out; -1 leaves the overlay up.
                Invoke("DisableOverlay", fadeOutTime);
            }
        }
    }

    void DisableOverlay(bool immediate = false)
    {
        if (immediate)
        {
            StopCoroutine("OverlayFadeIn");
            StopCoroutine("OverlayFadeOut");
            StopCoroutine("WaitAndShowOverlay");
            BorderOverlay.SetActive(false);
        }
        else
        {
            StopCoroutine("OverlayFadeIn");
            StopCoroutine("OverlayFadeOut");
            StopCoroutine("WaitAndShowOverlay");
            StartCoroutine("OverlayFadeOut", 1f);
        }
    }

    IEnumerator WaitAndShowOverlay(Color color)
    {
        // The 0.30 s fade-out of the shown overlay plus a 0.05 s margin.
        yield return new WaitForSeconds(0.30f + 0.05f);
        // By now the fade-out has deactivated the overlay, so this call takes the fresh-start
        // branch.
        ShowOverlay(color);
    }

    /// <summary>
    /// t rises from 0 by deltaTime/time each frame and alpha is t times OverlayOpacity; with time 1
    /// and opacity 0.5 at 60 fps, alpha gains about 0.008 per frame and ends exactly at
    /// OverlayOpacity.
    /// </summary>
    IEnumerator OverlayFadeIn(float time)
    {
        Color c = _borderOverlayImage.color;
        c.a = 0;
        _borderOverlayImage.color = c;
        BorderOverlay.SetActive(true);

        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / time)
        {
            c.a = t * OverlayOpacity;
            _borderOverlayImage.color = c;
            yield return null;
        }
        c.a = OverlayOpacity;
        _borderOverlayImage.color = c;
    }

    /// <summary>
    /// Writes the captured colour back every frame, so while it runs it overrides tint and alpha
    /// changes made in Update. It ends at alpha 0 and deactivates the overlay, which ShowOverlay
    /// checks through activeSelf.
    /// </summary>
    IEnumerator OverlayFadeOut(float time)
    {
        Color c = _borderOverlayImage.color;
        for (float t = 1.0f; t > 0.0f; t -= Time.deltaTime / time)
        {
            c.a = t * OverlayOpacity;
            _borderOverlayImage.color = c;
            yield return null;
        }
        // Don't forget to reset the transparancy afterwards
        c.a = 0;
        _borderOverlayImage.color = c;
        BorderOverlay.SetActive(false);
    }
    #endregion

    #region Buttons
    /// <summary>
    /// These button handlers only forward to GameManager; the menu changes follow from the
    /// resulting state change.
    /// </summary>
    public void ButtonStartOnePlayer()
    {
        GM.StartOnePlayer();
    }

    public void ButtonStartTwoPlayer()
    {
        GM.StartTwoPlayer();
    }

    /// <summary>
    /// Scores are loaded before the panel is shown. The panel replaces whichever menu opened it,
    /// judged by whether GM is in the pause menu, and the "LoadBitmaps" event is then raised.
    /// </summary>
    public void ButtonShowHighScores()
    {
        LoadHighScores();
        MenuHighScores.SetActive(true);
        EventSystem.current.SetSelectedGameObject(MenuHighScores.transform.FindChild("Button - Back").gameObject);

        if (GM.GameState == GameStates.PauzeMenu)
        {
            PauzeMenu.SetActive(false);
        }
        else
        {
            MainMenu.SetActive(false);
        }
        EventManager.Invoke("LoadBitmaps");
    }

    /// <summary>
    /// Same pattern as high scores: open the sub-menu, focus its "Button - Back" child, and hide
    /// the pause or main menu.
    /// </summary>
    public void ButtonShowInstructions()
    {
        MenuInstructions.SetActive(true);
        EventSystem.current.SetSelectedGameObject(MenuInstructions.transform.FindChild("Button - Back").gameObject);

        if (GM.GameState == GameStates.PauzeMenu)
        {
            PauzeMenu.SetActive(false);
        }
        else
        {
            MainMenu.SetActive(false);
        }
    }

    public void ButtonShowSettings()
    {
        MenuSettings.SetActive(true);
        EventSystem.current.SetSelectedGameObject(MenuSettings.transform.FindChild("Button - Back").gameObject);

        if (GM.GameState == GameStates.PauzeMenu)
        {
            PauzeMenu.SetActive(false);
        }
        else
        {
            MainMenu.SetActive(false);
        }
    }

    public void ButtonShowCredits()
    {
        MenuCredits.SetActive(true);
        EventSystem.current.SetSelectedGameObject(MenuCredits.transform.FindChild("Button - Back").gameObject);

        if (GM.GameState == GameStates.PauzeMenu)
        {
            PauzeMenu.SetActive(false);
        }
        else
        {
            MainMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Returns to the pause or main menu and hides all four sub-menus, whichever one was open.
    /// </summary>
    public void ButtonExitInstruction()
    {
        if (GM.GameState == GameStates.PauzeMenu)
        {
            PauzeMenu.SetActive(true);
            EventSystem.current.SetSelectedGameObject(PauzeMenu.transform.FindChild("Button - Continue").gameObject);
        }
        else
        {
            MainMenu.SetActive(true);
            EventSystem.current.SetSelectedGameObject(MainMenu.transform.FindChild("Button - Start 1").gameObject);
        }

        MenuInstructions.SetActive(false);
        MenuHighScores.SetActive(false);
        MenuSettings.SetActive(false);
        MenuCredits.SetActive(false);
    }

    public void ButtonQuitGame()
    {
        Common.QuitGame();
    }

    public void ButtonContinue()
    {
        // Returns to the state stored in LastGameState, which after pausing is the play state that
        // was left.
        GM.GameState = GM.LastGameState; 
    }

    public void ButtonNewGame()
    {
        GM.EndGame();
    }

    public void ChangeCameraOnRail(bool enable)
    {
        // Flips the flag on each call.
        GM.Cam.follow.UseCameraOnRail = !GM.Cam.follow.UseCameraOnRail;
    }
    #endregion

    public void SetAchievement(string text)
    {
        // Puts a heading line above the given text and shows the text object's parent.
        Achievement.GetComponent<Text>().text = "Achievement Unlocked\n" + text;
        Achievement.transform.parent.gameObject.SetActive(true);
    }
}
