/*
 * Drives a booted game scene through ordered step strings passed to Do (waits, clicks, key
 * presses, axis values) and, between steps, checks menus, music, intro, play, pause, camera modes
 * and the round end through GM, the racers, UI text and PlayerPrefs. FlowTests runs on the base
 * class's default seed. GameOverTests passes seed 6 to the GameTest base, and its tests share
 * RunIntoPit to reach GameOver. Tests that subscribe to EventManager events remove their handlers
 * in finally blocks, so a failing assertion leaves no handler behind on the static manager for
 * later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Menus, starting a round, pause, the camera and the game manager's state machine (seed 1).</summary>
public class FlowTests : GameTest
{
    /// <summary>
    /// Evaluated on each access, so it reads whichever OverallSoundManager exists at that moment
    /// rather than one captured earlier.
    /// </summary>
    static AudioSource Music => UnityEngine.Object.FindObjectOfType<OverallSoundManager>().MenuSettings.source;

    /// <summary>
    /// The tests treat a null from Find as not shown, so the hide checks below rely on Find giving
    /// null for hidden objects.
    /// </summary>
    static bool Active(string name) => Find(name) != null;

    [Fact]
    public void MainMenu_ShowsAndMenuMusicPlaysStartThenLoopsMiddle()
    {
        Do("wait 0.5");
        Assert.Equal(GameStates.MainMenu, GM.GameState);
        Assert.True(Active("MainMenu"));
        Assert.False(Active("HUD"));
        Assert.True(Music.isPlaying);
        Assert.Equal("menu_start", Music.clip.name);
        Assert.False(Music.loop);
        // Timeline: at 0.5 s the non-looping start clip plays, by 2.5 s the looping middle clip
        // has taken over, and at 7.5 s that loop is still playing.
        Do("wait 2");
        Assert.Equal("menu_mid", Music.clip.name);
        Assert.True(Music.loop);
        Do("wait 5");
        Assert.True(Music.isPlaying);
        Assert.Equal("menu_mid", Music.clip.name);
        AssertNoExceptions();
    }

    [Fact]
    public void StartOnePlayer_RunsIntroThenOnePlayerWithHudAndShooterBoss()
    {
        // Clicked before any wait: the scene has its first frame first, as in Unity.
        Do("click Button - Start 1", "wait 0.5");
        // At 0.5 s the round is still in Intro: the menu music has already stopped and all four
        // animators carry the IntroSequence flag.
        Assert.Equal(GameStates.Intro, GM.GameState);
        Assert.False(Active("MainMenu"));
        Assert.False(Music.isPlaying);
        Assert.True(Racer.deerAnimator.GetBool("IntroSequence"));
        Assert.True(Racer.squirrelAnimator.GetBool("IntroSequence"));
        Assert.True(GM.Boss.animator.GetBool("IntroSequence"));
        Assert.True(GM.Cam.animator.GetBool("IntroSequence"));
        Assert.True(GM.Boss.transform.position.z > GameScene.BossPosition.z + 5f, "the boss drives during the intro");

        // At 3.5 s after the click the intro is over: the flag is cleared, only player 1's HUD
        // shows, with 20 nuts and tree sap as two digits, and the boss is in the Shooter stage.
        Do("wait 3");
        Assert.Equal(GameStates.OnePlayer, GM.GameState);
        Assert.Equal(1, GM.AmountOfPlayers);
        Assert.False(Racer.deerAnimator.GetBool("IntroSequence"));
        Assert.True(Active("HUD"));
        Assert.True(Active("PlayerHUD 1"));
        Assert.False(Active("PlayerHUD 2"));
        Assert.Equal("20", TextOf("Nuts 1"));
        Assert.Equal("01", TextOf("TreeSap 1"));
        Assert.Equal(BossStage.Shooter, GM.Boss.behaviour.CurrentStage);
        Assert.True(GM.Boss.behaviour.MaxHealth > 0f);
        Assert.True(Racer.transform.position.z > GameScene.RacerPosition.z, "the racer runs");
        AssertNoExceptions();
    }

    [Fact]
    public void MenuMusic_StartDuringLoopFinishesThePassThenPlaysEndClip()
    {
        // The click at 3 s lands during the looping middle clip; its loop flag is cleared so the
        // pass runs out, the end clip plays 3.5 s after the click and nothing plays 6 s after it.
        Do("wait 3", "click Button - Start 1", "wait 0.5");
        Assert.True(Music.isPlaying);
        Assert.Equal("menu_mid", Music.clip.name);
        Assert.False(Music.loop);
        Do("wait 3");
        Assert.Equal("menu_end", Music.clip.name);
        Assert.True(Music.isPlaying);
        Do("wait 2.5");
        Assert.False(Music.isPlaying);
        AssertNoExceptions();
    }

    [Fact]
    public void StartTwoPlayer_SecondRacerWithOwnInputsHudsAndCameraHelper()
    {
        StartGame("Button - Start 2");
        Assert.Equal(GameStates.TwoPlayer, GM.GameState);
        Assert.Equal(2, GM.AmountOfPlayers);
        // GetPlayer(1) is the second racer, a clone distinct from Racer with PlayerNumber 1, which
        // matches the 1Fire and 1Jump input names below.
        PlayerInfo second = GM.GetPlayer(1);
        Assert.NotNull(second);
        Assert.Equal("Player(Clone)", second.transform.name);
        Assert.Equal(1, second.behaviour.PlayerNumber);
        Assert.NotSame(Racer.transform, second.transform);
        Assert.True(Active("PlayerHUD 1") && Active("PlayerHUD 2"));
        Assert.True(Active("Crosshair 1") && Active("Crosshair 2"));

        // Both racers must follow paths with the same number of points.
        Assert.Equal(second.movement._splinePath.GetListSize(), Racer.movement._splinePath.GetListSize());

        // Racer 1's inputs throw and jump racer 1, whose animators and sounds answer its own events.
        Do("press 1Fire", "press 1Jump", "wait 0.05");
        Assert.True(second.squirrelAnimator.GetBool("ThrowingNuts"));
        Assert.False(Racer.squirrelAnimator.GetBool("ThrowingNuts"));
        Assert.True(second.deerAnimator.GetBool("Jump"));
        Assert.False(Racer.deerAnimator.GetBool("Jump"));
        Assert.True(second.transform.GetComponent<PlayerSoundManager>().ThrowingSettings.source.isPlaying);
        Assert.False(Racer.transform.GetComponent<PlayerSoundManager>().ThrowingSettings.source.isPlaying);
        // After another 0.05 s the throw has spent one of racer 1's 20 nuts only, and each HUD
        // shows its own racer's count.
        Do("wait 0.05");
        Assert.Equal(19, second.behaviour.AmountOfNuts);
        Assert.Equal(20, Racer.behaviour.AmountOfNuts);
        Assert.Equal("19", TextOf("Nuts 2"));
        Assert.Equal("20", TextOf("Nuts 1"));

        GameObject helper = Find("CameraHelper");
        Assert.NotNull(helper);
        // The helper must sit within 1 unit of the racers' midpoint, with the camera about 15
        // units (13 to 17) above it and at most 1 unit to either side.
        Vector3 middle = (Racer.transform.position + second.transform.position) / 2f;
        Assert.True(Vector3.Distance(middle, helper.transform.position) < 1f);
        Vector3 cam = GM.Cam.camera.transform.position - helper.transform.position;
        Assert.InRange(cam.x, -1f, 1f);
        Assert.InRange(cam.y, 13f, 17f);

        // A new scene holds only its own racers' handlers: no left-over one of the clone answers racer 0.
        Do("press PauzeGame", "wait 0.1", "click Button - New Game", "click Button - Start 1", "wait 3.5", "press 0Fire", "wait 0.1");
        // One press of 0Fire in the new round leaves 19 of the 20 starting nuts, a single throw,
        // and the log must hold no "couldn't be started" message.
        Assert.Equal(19, Racer.behaviour.AmountOfNuts);
        Assert.DoesNotContain(Host.Log, line => line.Contains("couldn't be started"));
        AssertNoExceptions();
    }

    [Fact]
    public void SkipIntro_StartsPlayAtOnceWithBossAtItsStartingPosition()
    {
        // SkipIntro 0.3 s into the intro jumps straight to OnePlayer; the boss's z must lie from
        // 0.5 below to 4 above BossStartingPosition.
        Do("wait 0.1", "click Button - Start 1", "wait 0.3", "press SkipIntro", "wait 0.1");
        Assert.Equal(GameStates.OnePlayer, GM.GameState);
        Assert.Equal(BossStage.Shooter, GM.Boss.behaviour.CurrentStage);
        Assert.True(Active("HUD"));
        Assert.InRange(GM.Boss.transform.position.z, GameScene.BossStartingPosition.z - 0.5f, GameScene.BossStartingPosition.z + 4f);
        AssertNoExceptions();
    }

    [Fact]
    public void Pause_StillsWorldAndSoundsThenContinueResumesSameRound()
    {
        StartGame();
        // One throw before pausing, so the 19 nuts checked after Continue show the same round went
        // on rather than a fresh one.
        Do("press 0Fire", "wait 0.5", "press PauzeGame", "wait 0.1");
        Assert.Equal(GameStates.PauzeMenu, GM.GameState);
        Assert.True(Active("PauzeMenu"));
        Assert.False(Active("HUD"));
        // With timeScale 0 nothing moves: Assert.Equal compares through IEquatable Equals, so the
        // positions must match exactly after 1 s, not just within the == tolerance.
        Assert.Equal(0f, Time.timeScale);
        Vector3 racer = Racer.transform.position, boss = GM.Boss.transform.position;
        Do("wait 1");
        Assert.Equal(racer, Racer.transform.position);
        Assert.Equal(boss, GM.Boss.transform.position);
        Assert.False(GM.Boss.transform.GetComponent<BossSoundManager>().EngineSettings.source.isPlaying);
        Assert.False(Racer.transform.GetComponent<PlayerSoundManager>().RunningSettings.source.isPlaying);

        Do("click Button - Continue", "wait 0.5");
        Assert.Equal(GameStates.OnePlayer, GM.GameState);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Active("PauzeMenu"));
        Assert.True(Active("HUD"));
        Assert.Equal(19, Racer.behaviour.AmountOfNuts);
        Assert.Equal(BossStage.Shooter, GM.Boss.behaviour.CurrentStage);
        // After 0.5 s of play the racer's z must have grown by 3 to 15 units from where it was
        // paused, and the engine and running sounds play again.
        Assert.InRange(Racer.transform.position.z, racer.z + 3f, racer.z + 15f);
        Assert.True(GM.Boss.transform.GetComponent<BossSoundManager>().EngineSettings.source.isPlaying);
        Assert.True(Racer.transform.GetComponent<PlayerSoundManager>().RunningSettings.source.isPlaying);
        AssertNoExceptions();
    }

    [Fact]
    public void Menus_SubmenusOpenAndBackReturns_SettingsTogglesRail_QuitEnds()
    {
        // Ten scores under keys "1" to "10", highest first; the high-score screen must list them
        // in this order, each followed by a newline.
        int[] saved = { 900, 800, 700, 600, 500, 400, 300, 200, 100, 50 };
        for (int i = 0; i < 10; i++) PlayerPrefs.SetInt((i + 1).ToString(), saved[i]);
        Do("wait 0.1");
        // Each submenu replaces the main menu and Back brings it back; in the settings pass the
        // camera-on-rail toggle is also flipped from off to on.
        foreach (var (button, menu) in new[] { ("Button - High Scores", "MenuHighScores"), ("Button - Instructions", "MenuInstructions"),
                     ("Button - Settings", "MenuSettings"), ("Button - Credits", "MenuCredits") })
        {
            Do("click " + button, "wait 0.1");
            Assert.True(Active(menu), menu);
            Assert.False(Active("MainMenu"));
            if (menu == "MenuHighScores")
            {
                Assert.Equal(string.Join("\n", saved) + "\n", TextOf("HighScores"));
            }
            if (menu == "MenuSettings")
            {
                Assert.False(GM.Cam.follow.UseCameraOnRail);
                Do("click Toggle - Camera On Rail");
                Assert.True(GM.Cam.follow.UseCameraOnRail);
            }
            Do("click Button - Back", "wait 0.1");
            Assert.False(Active(menu));
            Assert.True(Active("MainMenu"));
        }
        // Quit is observed only through Host.QuitRequested, false before the click and true after
        // it.
        Assert.False(Host.QuitRequested);
        Do("click Button - Quit");
        Assert.True(Host.QuitRequested);
        AssertNoExceptions();
    }

    [Fact]
    public void Submenu_FromPauseMenu_BackReturnsToPauseMenu()
    {
        StartGame();
        // A submenu opened from the pause menu hides it, and Back returns to the pause menu, not
        // the main menu, with the state still PauzeMenu.
        Do("press PauzeGame", "wait 0.1", "click Button - Instructions", "wait 0.1");
        Assert.True(Active("MenuInstructions"));
        Assert.False(Active("PauzeMenu"));
        Do("click Button - Back", "wait 0.1");
        Assert.True(Active("PauzeMenu"));
        Assert.False(Active("MainMenu"));
        Assert.Equal(GameStates.PauzeMenu, GM.GameState);
        AssertNoExceptions();
    }

    [Fact]
    public void HighScores_WithNoneSaved_ListsTenZeros()
    {
        Do("wait 0.1", "click Button - High Scores");
        // With no score saved in this test, all ten ranks must still be listed, each as 0.
        Assert.Equal(string.Concat(Enumerable.Repeat("0\n", 10)), TextOf("HighScores"));
    }

    [Fact]
    public void Camera_IntroFlagThenFollowsRacerThenFreeCameraMovesAndTurns()
    {
        // The camera animator runs the intro and is switched off once play starts, 4.5 s after the
        // click.
        Do("wait 0.1", "click Button - Start 1", "wait 0.5");
        Assert.True(GM.Cam.animator.enabled);
        Assert.True(GM.Cam.animator.GetBool("IntroSequence"));
        Do("wait 4");
        Assert.False(GM.Cam.animator.enabled);
        Assert.False(GM.Cam.animator.GetBool("IntroSequence"));
        // The follow camera then keeps about 15 units above the racer, 20 to 34 units ahead in z
        // and within 4 units sideways.
        Vector3 lead = GM.Cam.camera.transform.position - Racer.transform.position;
        Assert.InRange(lead.y, 13f, 17f);
        Assert.InRange(lead.z, 20f, 34f);
        Assert.InRange(lead.x, -4f, 4f);
        // A lead over no ground keeps its height.
        GM.Cam.follow.CameraLeading = new Vector3(60f, 15f, 30f);
        Do("wait 0.5");
        Assert.InRange(GM.Cam.camera.transform.position.y - Racer.transform.position.y, 13f, 17f);

        // ToggleCamera hands control from the follow camera to the free camera; with no input it
        // must drift less than 0.5 units in 0.5 s.
        Do("press ToggleCamera", "wait 0.1");
        Assert.True(GM.Cam.free.IsEnabled);
        Assert.False(GM.Cam.follow.IsEnabled);
        Transform cam = GM.Cam.camera.transform;
        Vector3 at = cam.position, forward = cam.forward;
        Do("wait 0.5");
        Assert.True(Vector3.Distance(at, cam.position) < 0.5f, "the free camera stays without input");

        // Half a second of full forward axis must carry the camera more than 10 units along the
        // forward direction captured before the move; strafe is checked the same way along
        // cam.right.
        Do("axis FreeCamForward 1", "wait 0.5", "axis FreeCamForward 0", "wait 0.5");
        Vector3 moved = cam.position - at;
        Assert.True(Vector3.Dot(moved, forward) > 10f, "moved forward " + moved);
        at = cam.position;
        Do("axis FreeCamStrafe 1", "wait 0.5", "axis FreeCamStrafe 0", "wait 0.5");
        Assert.True(Vector3.Dot(cam.position - at, cam.right) > 10f);

        // Mouse X alone must turn the view by less than 0.1 degrees; only with Mouse1 held for 1 s
        // must it turn.
        Do("axis Mouse X 60", "wait 0.5");
        Assert.True(Vector3.Angle(forward, cam.forward) < 0.1f, "no turn without the right mouse button");
        Do("hold Mouse1", "wait 1", "release Mouse1", "axis Mouse X 0");
        // For a level forward (0, 0, 1) turned 20 degrees to the right, cam.forward is (0.342, 0,
        // 0.940), the cross product's y is 0.342 and asin gives 20 degrees; a left turn gives a
        // negative value and fails the 5 to 40 range.
        float yaw = Mathf.Asin(Vector3.Cross(forward, cam.forward).y / new Vector2(forward.x, forward.z).magnitude) * Mathf.Rad2Deg;
        Assert.InRange(yaw, 5f, 40f);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void CameraOnRail_StartsFarAheadOfBossAndStaysOverTheTrackWatchingTheRacerAllRound(int seed)
    {
        // Boot restarts the scene with the given seed, so the rail camera is checked once per
        // seed; the toggle is clicked in settings before the round starts.
        GameScene.Boot(seed);
        Do("click Button - Settings", "click Toggle - Camera On Rail", "click Button - Back");
        StartGame();
        Camera cam = GM.Cam.camera;
        // At the start of play the rail camera must be 80 to 110 units ahead of the boss in z.
        Assert.InRange(cam.transform.position.z - GM.Boss.transform.position.z, 80f, 110f);
        Do("axis 0Horizontal -1", "wait 0.5", "axis 0Horizontal 0");
        // Checks every 0.5 s for up to 30 s, stopping early once the state leaves OnePlayer: a ray
        // straight down must hit the Ground layer 13 to 17 units below, and the racer must project
        // in front of the camera (z > 0) and inside the screen.
        for (int i = 0; i < 60 && GM.GameState == GameStates.OnePlayer; i++)
        {
            Do("wait 0.5");
            RaycastHit ground;
            Assert.True(Physics.Raycast(cam.transform.position, Vector3.down, out ground, 100f, LayerMask.GetMask("Ground")), "over the track at " + cam.transform.position);
            Assert.InRange(ground.distance, 13f, 17f);
            Vector3 seen = cam.WorldToScreenPoint(Racer.transform.position);
            Assert.True(seen.z > 0f && seen.x > 0f && seen.x < cam.pixelWidth && seen.y > 0f && seen.y < cam.pixelHeight, "racer seen at " + seen);
        }
        AssertNoExceptions();
    }

    [Fact]
    public void GameState_EventSeesOldState_StartedOnlyFromIntro_TimerZeroed()
    {
        // Each event records the pair (GM.GameState at call time, new state), so the expected list
        // shows the handler runs while GM.GameState still holds the old state.
        var seen = new List<(GameStates from, GameStates to)>();
        int started = 0;
        StandardEvent<GameStates> onState = s => seen.Add((GM.GameState, s));
        StandardEvent onStarted = () => started++;
        EventManager<GameStates>.AddEvent("GameState", onState);
        EventManager.AddEvent("GameStarted", onStarted);
        try
        {
            StartGame();
            Assert.Equal(1, started);
            Do("press PauzeGame", "wait 0.5");
            // LastGameState is the state before the current one: OnePlayer while paused, then
            // PauzeMenu just after Continue, when StateTimer has just been reset to 0.
            Assert.Equal(GameStates.OnePlayer, GM.LastGameState);
            Do("click Button - Continue");
            Assert.Equal(0f, GM.StateTimer);
            Assert.Equal(GameStates.PauzeMenu, GM.LastGameState);
            Do("wait 0.5");
            // GameStarted fires only on the Intro to OnePlayer step, so resuming from the pause
            // leaves the count at 1; 0.5 s later the timer reads 0.4 to 0.6.
            Assert.Equal(1, started);
            Assert.Equal(new[]
            {
                (GameStates.MainMenu, GameStates.Intro), (GameStates.Intro, GameStates.OnePlayer),
                (GameStates.OnePlayer, GameStates.PauzeMenu), (GameStates.PauzeMenu, GameStates.OnePlayer),
            }, seen);
            Assert.InRange(GM.StateTimer, 0.4f, 0.6f);
        }
        finally
        {
            EventManager<GameStates>.RemoveEvent("GameState", onState);
            EventManager.RemoveEvent("GameStarted", onStarted);
        }
    }

    [Fact]
    public void PauzeGame_DuringIntroOrMainMenu_DoesNothing()
    {
        // PauzeGame is ignored in the main menu and during the intro: the state is kept and no
        // pause menu appears.
        Do("wait 0.1", "press PauzeGame", "wait 0.1");
        Assert.Equal(GameStates.MainMenu, GM.GameState);
        Do("click Button - Start 1", "wait 0.5", "press PauzeGame", "wait 0.1");
        Assert.Equal(GameStates.Intro, GM.GameState);
        Assert.False(Active("PauzeMenu"));
    }

    [Theory]
    [InlineData(GameStates.GameOver, "LostGame", "YOU LOST!", "lose")]
    [InlineData(GameStates.GameWin, "BossBeaten", "YOU WON!", "win")]
    public void RoundEnd_RaisesItsEventOnceAndSavesDistance(GameStates end, string raised, string banner, string sound)
    {
        // Both end events are counted so each case can check that only its own event fired, and
        // exactly once.
        var counts = new Dictionary<string, int> { ["LostGame"] = 0, ["BossBeaten"] = 0 };
        StandardEvent lost = () => counts["LostGame"]++, beaten = () => counts["BossBeaten"]++;
        EventManager.AddEvent("LostGame", lost);
        EventManager.AddEvent("BossBeaten", beaten);
        try
        {
            StartGame();
            Do("wait 1");
            // Setting GM.GameState directly must raise the matching event at once, before any
            // wait.
            GM.GameState = end;
            Assert.Equal(1, counts[raised]);
            Assert.Equal(1, counts.Values.Sum());
            // Pausing and continuing from an end state must return to that state, not to play, and
            // must not raise the end event again.
            Do("press PauzeGame", "wait 0.1", "click Button - Continue", "wait 0.1");
            Assert.Equal(end, GM.GameState);
            Assert.Equal(1, counts.Values.Sum());
            Assert.Equal(banner, TextOf("BigText"));
            Assert.NotNull(Find(sound));
            Assert.True((int)GM.DistanceTravelled > 20);
            // The distance truncated to int is saved under key "1"; key "2" stays 0, as no older
            // score was there to push down.
            Assert.Equal((int)GM.DistanceTravelled, PlayerPrefs.GetInt("1"));
            Assert.Equal(0, PlayerPrefs.GetInt("2"));
        }
        finally
        {
            EventManager.RemoveEvent("LostGame", lost);
            EventManager.RemoveEvent("BossBeaten", beaten);
        }
    }
}

/// <summary>Seed 6: the first section holds a pit on the centre line, so a racer running straight dies.</summary>
public class GameOverTests : GameTest
{
    public GameOverTests() : base(6) { }

    /// <summary>
    /// Starts a round with the given button, or keeps the running round when it is null, then waits
    /// in 0.1 s steps for up to 10 s until GameOver; not reaching it fails the test.
    /// </summary>
    static void RunIntoPit(string button = "Button - Start 1")
    {
        if (button != null) StartGame(button);
        for (int i = 0; i < 100 && GM.GameState != GameStates.GameOver; i++) Wait(0.1f);
        Assert.Equal(GameStates.GameOver, GM.GameState);
    }

    [Fact]
    public void DeadRacer_LosesRound_CameraToBoss_ScoreSaved_NewGameGivesFreshMenu()
    {
        RunIntoPit();
        Assert.Equal(PlayerStates.Dead, Racer.behaviour.PlayerState);
        Assert.Equal("YOU LOST!", TextOf("BigText"));
        Assert.True(Find("lose").GetComponent<AudioSource>().isPlaying);
        // With no boss hit before the loss, the "Do you even play?" key is set to 1 and the
        // achievement text shows.
        Assert.Equal(1, PlayerPrefs.GetInt("Do you even play?"));
        Assert.Equal("Achievement Unlocked\nDo you even play?", TextOf("AchievementText"));
        // Truncated to int here just as in the saved score it must equal.
        int distance = (int)GM.DistanceTravelled;
        Assert.True(distance > 30);
        Assert.Equal(distance, PlayerPrefs.GetInt("1"));

        // The camera turns to the boss, and goes on with it after a pause.
        foreach (string[] then in new[] { new[] { "wait 2" }, new[] { "press PauzeGame", "wait 0.1", "click Button - Continue", "wait 2" } })
        {
            Do(then);
            Transform cam = GM.Cam.camera.transform, boss = GM.Boss.transform;
            Vector3 lead = cam.position - boss.position;
            Assert.InRange(lead.y, 13f, 17f);
            // The camera must stay about 15 units above the boss, 20 to 36 units away
            // horizontally, and look within 30 degrees of it, both after 2 s and again after a
            // pause and Continue.
            Assert.InRange(new Vector2(lead.x, lead.z).magnitude, 20f, 36f);
            Assert.True(Vector3.Angle(cam.forward, boss.position - cam.position) < 30f, "looks at the boss");
        }
        AssertNoExceptions();

        // New Game after a loss gives a fresh main menu: no banner, the player back at
        // RacerPosition within 0.1, the saved score kept and timeScale back to 1 although the game
        // was paused.
        Do("press PauzeGame", "wait 0.1", "click Button - New Game");
        Assert.Equal(GameStates.MainMenu, GM.GameState);
        Assert.True(Find("MainMenu") != null);
        Assert.Null(Find("BigText"));
        Assert.True(Vector3.Distance(GameScene.RacerPosition, Find("Player").transform.position) < 0.1f);
        Assert.Equal(distance, PlayerPrefs.GetInt("1"));
        Assert.Equal(1f, Time.timeScale);
        // Clicked at once: the fresh scene has its first frame first.
        Do("click Button - Start 1", "wait 3.5");
        Assert.Equal(GameStates.OnePlayer, GM.GameState);
        AssertNoExceptions();
    }

    [Fact]
    public void HighScore_NewDistanceInsertedInRankOrder_LastDropsOut()
    {
        // Ranks 6 to 10 are low enough that the new distance (31 to 599) falls between 600 and 30:
        // it takes rank 6, the lower ones shift down one place and 1 drops out.
        int[] saved = { 1000, 900, 800, 700, 600, 30, 20, 10, 5, 1 };
        for (int i = 0; i < 10; i++) PlayerPrefs.SetInt((i + 1).ToString(), saved[i]);
        RunIntoPit();
        int d = (int)GM.DistanceTravelled;
        Assert.InRange(d, 31, 599);
        int[] expected = { 1000, 900, 800, 700, 600, d, 30, 20, 10, 5 };
        Assert.Equal(expected, Enumerable.Range(1, 10).Select(r => PlayerPrefs.GetInt(r.ToString())));
        Do("press PauzeGame", "wait 0.1", "click Button - High Scores");
        Assert.Equal(string.Join("\n", expected) + "\n", TextOf("HighScores"));
    }

    [Fact]
    public void BossHitBeforeDeath_NoDoYouEvenPlay()
    {
        StartGame();
        // A hit that leaves the part standing ("BossHit"); a destroying hit raises "BossPartDestroyed".
        BossPart part = GM.Boss.transform.Find("Launcher_M").GetComponent<BossPart>();
        // The part's world position becomes screen pixels, which are divided by the canvas scale
        // factor, the unit AimingPoint is given in here.
        Racer.behaviour.AimingPoint = GM.Cam.camera.WorldToScreenPoint(part.transform.position) / GM.Cam.canvas.scaleFactor;
        float healthAtLoss = -1f;
        // Reads the part's health at the moment the loss event fires; the starting -1 would show
        // that it never fired.
        StandardEvent onLost = () => healthAtLoss = part.PartHealth;
        EventManager.AddEvent("LostGame", onLost);
        Do("press 0Fire");
        try { RunIntoPit(null); }
        finally { EventManager.RemoveEvent("LostGame", onLost); }
        // A health of 5 at the loss confirms the hit; after it the achievement key stays 0 and no
        // popup is found.
        Assert.Equal(5f, healthAtLoss);
        Assert.Equal(0, PlayerPrefs.GetInt("Do you even play?"));
        Assert.Null(Find("AchievementPopup"));
        AssertNoExceptions();
    }

    [Fact]
    public void TwoPlayers_OneDies_CameraFollowsSurvivor()
    {
        // GameOver comes while one of the two racers is still alive, so a single death ends the
        // round.
        RunIntoPit("Button - Start 2");
        PlayerInfo dead = GM.GetPlayers().First(p => p.behaviour.PlayerState == PlayerStates.Dead);
        PlayerInfo alive = GM.GetPlayers().First(p => p.behaviour.PlayerState != PlayerStates.Dead);
        Do("wait 1", "press PauzeGame", "wait 0.1", "click Button - Continue", "wait 2");
        // The camera then centres on the survivor (sideways offset under 0.5) while the dead racer
        // lies more than 3 units to the side.
        Vector3 lead = GM.Cam.camera.transform.position - alive.transform.position;
        Assert.InRange(lead.y, 13f, 17f);
        Assert.True(Mathf.Abs(dead.transform.position.x - alive.transform.position.x) > 3f);
        Assert.InRange(lead.x, -0.5f, 0.5f);
        Assert.InRange(lead.z, 20f, 36f);
        Assert.Equal("YOU LOST!", TextOf("BigText"));
        AssertNoExceptions();
    }

    [Fact]
    public void FreeCameraAfterRound_HoldsBoss_ToggledOffEndsGame()
    {
        // After a loss the free camera takes over and the boss stays exactly where it was;
        // toggling back ends the game in the main menu with the boss exactly at BossPosition.
        RunIntoPit();
        Do("press ToggleCamera", "wait 0.1");
        Assert.True(GM.Cam.free.IsEnabled);
        Vector3 boss = GM.Boss.transform.position;
        Do("wait 1");
        Assert.Equal(boss, GM.Boss.transform.position);
        Do("press ToggleCamera", "wait 0.1");
        Assert.Equal(GameStates.MainMenu, GM.GameState);
        Assert.True(Find("MainMenu") != null);
        Assert.False(GM.Cam.free.IsEnabled);
        Assert.Equal(GameScene.BossPosition, GM.Boss.transform.position);
        AssertNoExceptions();
    }
}
