/*
 * Exercises achievements, racer and boss sounds, volume settings, both track builders, the level
 * manager, several small behaviours, the old launcher and the event manager, each test on a
 * freshly booted scene driven by typed commands and simulated time. MoreMarker records every
 * object that wakes in one static list. The track tests clear that list after setup and then read
 * it to learn which pieces were created and in what order. The helpers build objects inactive,
 * with children at fixed offsets, so fields can be set before the components wake. The seed 2 and
 * seed 3 classes reuse these helpers for tests that depend on the track those seeds lay out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ParamType = UnityEngine.AnimatorControllerParameterType;

/// <summary>
/// The list is static and shared by every test. Tests clear it after their setup, so it holds only
/// objects that woke afterwards, in the order their Awake ran.
/// </summary>
public class MoreMarker : MonoBehaviour
{
    public static readonly List<Transform> Woken = new List<Transform>();
    void Awake() => Woken.Add(transform);
}

public class MoreTests : GameTest
{
    /// <summary>
    /// Each press is followed by a 0.1 s wait, so Fire(20) spans about 2 s of game time.
    /// </summary>
    static void Fire(int times)
    {
        for (int i = 0; i < times; i++) Do("press 0Fire", "wait 0.1");
    }

    /// <summary>
    /// A key that was never saved reads as 0, so a missing flag counts as locked.
    /// </summary>
    static bool Unlocked(string name) => PlayerPrefs.GetInt(name, 0) == 1;

    /// <summary>
    /// The object is deactivated before any component is added. Components added afterwards do not
    /// wake until the caller activates the object, which leaves room to set their fields first.
    /// </summary>
    static GameObject NewInactive(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Rotation is a yaw about the y axis only, so a child's forward stays level.
    /// </summary>
    static Transform Child(GameObject parent, string name, Vector3 localPosition, float yaw = 0f)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent.transform);
        t.localPosition = localPosition;
        t.localRotation = Quaternion.Euler(0f, yaw, 0f);
        return t;
    }

    /// <summary>
    /// The box's centre is at y 1.5 and its height is 3, so it stands on the ground. It is 8 wide
    /// and 1 deep, placed straight ahead of racer 0 along world z by the given distance.
    /// </summary>
    internal static void Rock(float ahead)
    {
        GameObject rock = new GameObject("Rock") { tag = "Obstruction", layer = LayerMask.NameToLayer("CollisionEnvironment") };
        rock.transform.position = Racer.transform.position + new Vector3(0f, 0f, ahead);
        BoxCollider box = rock.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1.5f, 0f);
        box.size = new Vector3(8f, 3f, 1f);
    }

    /// <summary>
    /// The clip name doubles as the failure message.
    /// </summary>
    static void Playing(string clip, AudioSettings settings) =>
        Assert.True(settings.source.isPlaying && settings.source.clip.name == clip, clip);

    /// <summary>
    /// The distance must be strictly below the tolerance. Both vectors are printed on failure.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " vs " + actual);

    /// <summary>
    /// Twenty shots within about two seconds unlock the achievement. The popup is still active 4.7
    /// s later and gone after 5.2 s. GameObject.Find returns only active objects, so a null result
    /// means the popup is deactivated or destroyed.
    /// </summary>
    [Fact]
    public void Blitzkrieg_PopupForFiveSeconds_SavedAndShownOnHighScores()
    {
        StartGame();
        Fire(20);
        Assert.True(Find("AchievementPopup").activeSelf);
        Assert.Equal("Achievement Unlocked\nBlitzkrieg", TextOf("AchievementText"));
        Assert.NotNull(Find("achievement"));
        Assert.True(Unlocked("Blitzkrieg"));
        Wait(4.7f);
        Assert.True(Find("AchievementPopup").activeSelf);
        Wait(0.5f);
        Assert.Null(Find("AchievementPopup"));

        // The test pauses, returns to the menu with New Game and opens the high scores. There each
        // achievement image's sprite name shows whether it is unlocked or locked.
        Do("press PauzeGame", "wait 0.1", "click Button - New Game", "wait 0.1", "click Button - High Scores");
        Assert.Equal("Blitzkrieg", Find("Achievement - Blitzkrieg").GetComponent<Image>().sprite.name);
        Assert.Equal("Achievement locked", Find("Achievement - You're boring").GetComponent<Image>().sprite.name);
        AssertNoExceptions();
    }

    /// <summary>
    /// The nineteen shots take about 1.9 s and the pause 7.9 s, so the last nut leaves close to 10
    /// s after firing began. Counted from the start of play, that is later still. A nut count of
    /// zero proves all twenty were thrown, yet nothing unlocks.
    /// </summary>
    [Fact]
    public void Blitzkrieg_NotWhenTheLastNutComesAfterTenSecondsOfPlay()
    {
        StartGame();
        Fire(19);
        Wait(7.9f);
        Fire(1);
        Wait(0.2f);
        Assert.Equal(0, Racer.behaviour.AmountOfNuts);
        Assert.False(Unlocked("Blitzkrieg"));
        Assert.Null(Find("AchievementPopup"));
    }

    /// <summary>
    /// The shot lands at about 1.4 s. Fire's own 0.1 s wait plus 28.8 s is still short of the mark,
    /// while 30.4 s after the shot the flag is set. The threshold therefore lies between those two
    /// times.
    /// </summary>
    [Fact]
    public void YoureBoring_ThirtySecondsAfterTheLastShot()
    {
        StartGame();
        Do("wait 1.4");
        Fire(1);
        Do("wait 28.8");
        Assert.False(Unlocked("You're boring"));
        Do("wait 1.5");
        Assert.True(Unlocked("You're boring"));
        Assert.Equal("Achievement Unlocked\nYou're boring", TextOf("AchievementText"));
    }

    /// <summary>
    /// All four flags are set before the reset component exists. Reading them back with a default
    /// of -1 tells a value zeroed by the reset apart from a key that was deleted.
    /// </summary>
    [Fact]
    public void AchievementsReset_ZeroesTheSavedFlags()
    {
        string[] names = { "You beat the boss", "Blitzkrieg", "You're boring", "Do you even play?" };
        foreach (string name in names) PlayerPrefs.SetInt(name, 1);
        new GameObject("Reset").AddComponent<AchievementsReset>();
        Do("wait 0.1", "click Button - High Scores");
        foreach (string name in names)
        {
            Assert.Equal(0, PlayerPrefs.GetInt(name, -1));
            Assert.Equal("Achievement locked", Find("Achievement - " + name).GetComponent<Image>().sprite.name);
        }
    }

    /// <summary>
    /// At full speed the running loop plays with pitch near 1. One second of full slowing drops
    /// both pitch and volume into 0.15–0.3.
    /// </summary>
    [Fact]
    public void RacerSounds_FollowSpeedThrowSlideHitDieAndPause()
    {
        StartGame();
        PlayerSoundManager sound = Racer.transform.GetComponent<PlayerSoundManager>();
        AudioSource running = sound.RunningSettings.source;
        Assert.True(running.isPlaying);
        Assert.InRange(running.pitch, 0.9f, 1.05f);
        Do("axis 0Slow 1", "wait 1");
        Assert.InRange(running.pitch, 0.15f, 0.3f);
        Assert.InRange(running.volume, 0.15f, 0.3f);
        Do("axis 0Slow 0");

        Fire(1);
        Playing("racer_throw", sound.ThrowingSettings);
        // Holding crouch starts the slide: a start clip and a sliding loop play together, and the
        // loop keeps going for as long as crouch is held.
        Do("hold 0Crouch", "wait 0.1");
        Playing("racer_slide_start", sound.SlidingStartSettings);
        Playing("racer_slide", sound.SlidingAlongSettings);
        Do("wait 1.2");
        Playing("racer_slide", sound.SlidingAlongSettings);
        // The running loop has faded out and stays silent while sliding.
        Assert.Equal(0f, running.volume);
        Do("release 0Crouch", "wait 0.1");
        Assert.False(sound.SlidingAlongSettings.source.isPlaying);

        // Pausing stops both the racer's running loop and the boss engine, and Continue resumes
        // both.
        AudioSource engine = GM.Boss.transform.GetComponent<BossSoundManager>().EngineSettings.source;
        Do("press PauzeGame", "wait 0.1");
        Assert.False(running.isPlaying || engine.isPlaying);
        Do("click Button - Continue", "wait 0.1");
        Assert.True(running.isPlaying && engine.isPlaying);

        // A rock 6 m ahead is reached within half a second, which plays the hit clip.
        Rock(6f);
        Do("wait 0.5");
        Playing("racer_hit", sound.HitObjectSettings);

        // Moving the boss onto the racer kills it within one step and plays the death clip.
        GM.Boss.transform.position = Racer.transform.position;
        Do("wait 0.1");
        Assert.Equal(PlayerStates.Dead, Racer.behaviour.PlayerState);
        Playing("racer_die", sound.DieSettings);
        AssertNoExceptions();
    }

    /// <summary>
    /// The expected engine pitch is 1 while regular, 0.6 while slowed and 1.8 while enraged. The
    /// pitch is checked only after a 0.1 s wait, whereas the enrage clip is already playing right
    /// after the state setter.
    /// </summary>
    [Fact]
    public void BossSounds_EngineEnrageHitsSplatCrushSawAndDeath()
    {
        StartGame();
        BossBehaviour boss = GM.Boss.behaviour;
        BossSoundManager sound = GM.Boss.transform.GetComponent<BossSoundManager>();
        AudioSource engine = sound.EngineSettings.source, saw = sound.SawbladeSettings.source;
        Assert.Equal(1f, engine.pitch, 3);
        boss.SlowBossState(5f);
        Wait(0.1f);
        Assert.Equal(0.6f, engine.pitch, 3);
        boss.SpeedState = BossSpeedStates.Enrage;
        Playing("boss_enrage", sound.EnrageSettings);
        Wait(0.1f);
        Assert.Equal(1.8f, engine.pitch, 3);
        boss.SpeedState = BossSpeedStates.Regular;

        // A part hit, a mine splat and a crush each create a one-shot object named after its clip,
        // at the position passed in. The hit sound object is gone within 0.6 s.
        GM.Boss.transform.Find("Launcher_M").GetComponent<BossPart>().DamagePosition(1f, new Vector3(1f, 2f, 3f));
        EventManager<Vector3>.Invoke("MineSplat", new Vector3(4f, 0f, 5f));
        EventManager<Vector3>.Invoke("CrushEnvironment", new Vector3(6f, 0f, 7f));
        Near(new Vector3(1f, 2f, 3f), Find("boss_hit").transform.position);
        Near(new Vector3(4f, 0f, 5f), Find("mine_splat").transform.position);
        Near(new Vector3(6f, 0f, 7f), Find("boss_crush").transform.position);
        Assert.True(Find("boss_crush").GetComponent<AudioSource>().isPlaying);
        Wait(0.6f);
        Assert.Null(Find("boss_hit"));

        // This listener records which arm each sweep event names, so both their order and their
        // count can be checked.
        var sweeps = new List<string>();
        StandardEvent<string> onSweep = arm => sweeps.Add(arm);
        EventManager<string>.AddEvent("StartSweepMovement", onSweep);
        boss.CurrentStage = BossStage.SweeperConstruct;
        boss.ActionState = BossActionStates.Sweep;
        Assert.Equal("saw_start", saw.clip.name);
        Assert.True(saw.isPlaying && !saw.loop);
        Assert.Empty(sweeps);
        // Paused, the start clip has not ended: no loop and no sweep until it has played out.
        Do("press PauzeGame", "wait 1.5");
        Assert.Equal("saw_start", saw.clip.name);
        Assert.Empty(sweeps);
        // After Continue, 1.1 s lets the start clip finish. The saw then switches to its looping
        // clip, and one sweep event is raised per arm, left before right.
        Do("click Button - Continue");
        Wait(1.1f);
        Assert.Equal("saw_loop", saw.clip.name);
        Assert.True(saw.isPlaying && saw.loop);
        Assert.Equal(new[] { "Arm_L", "Arm_R" }, sweeps);
        // Leaving the sweep plays the end clip once, not looped.
        boss.ActionState = BossActionStates.None;
        Assert.Equal("saw_end", saw.clip.name);
        Assert.True(saw.isPlaying && !saw.loop);
        EventManager<string>.RemoveEvent("StartSweepMovement", onSweep);

        // Entering the Deader stage silences the saw even though the sweep state was just set, and
        // spawns the death sound object.
        boss.ActionState = BossActionStates.Sweep;
        boss.CurrentStage = BossStage.Deader;
        Assert.False(saw.isPlaying);
        Assert.NotNull(Find("boss_death"));
        AssertNoExceptions();
    }

    /// <summary>
    /// The saved volumes are written before the ChangeSoundVolume event, which applies music to the
    /// menu source and FX to the boss engine. The game volume is read back through Common.
    /// </summary>
    [Fact]
    public void ChangeSoundVolume_AppliesTheSavedVolumeOfEachType()
    {
        PlayerPrefs.SetFloat("MusicVolume", 0.3f);
        PlayerPrefs.SetFloat("FXVolume", 0.6f);
        PlayerPrefs.SetFloat("GameVolume", 0.8f);
        Wait(0.1f);
        EventManager.Invoke("ChangeSoundVolume");
        Assert.Equal(0.3f, Find("OverallSoundManager").GetComponent<OverallSoundManager>().MenuSettings.source.volume, 3);
        Assert.Equal(0.6f, GM.Boss.transform.GetComponent<BossSoundManager>().EngineSettings.source.volume, 3);
        Assert.Equal(0.8f, Common.GetSoundVolumeFor(SoundTypes.Game), 3);
        // The FX value changes without the event being raised again, yet the next mine splat plays
        // at 0.5. One-shot sounds therefore take the saved volume at the moment they are created.
        PlayerPrefs.SetFloat("FXVolume", 0.5f);
        EventManager<Vector3>.Invoke("MineSplat", Vector3.zero);
        Assert.Equal(0.5f, Find("mine_splat").GetComponent<AudioSource>().volume, 3);

        // The racer's running loop too, at full speed.
        StartGame();
        EventManager.Invoke("ChangeSoundVolume");
        // Half a second lets the running loop's volume settle at full speed. The expected range
        // lies below full volume.
        Wait(0.5f);
        Assert.InRange(Racer.transform.GetComponent<PlayerSoundManager>().RunningSettings.source.volume, 0.45f, 0.53f);
    }

    /// <summary>
    /// The start template's exit is 30 ahead and yawed 20 degrees. Each part's entry sits 5 behind
    /// its origin and its exit is yawed 15 degrees, with difficulties 0 and 3. The templates stay
    /// inactive, so only pieces the builder creates wake into the marker list.
    /// </summary>
    [Fact]
    public void RandomGeneratorBig_LaysTenPiecesEndToEndOnGameStart()
    {
        GameObject start = NewInactive("BigStart", Vector3.zero);
        start.AddComponent<MoreMarker>();
        Child(start, "EndPoint", new Vector3(0f, 0f, 30f), 20f);
        GameObject[] parts = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            parts[i] = NewInactive("BigPart" + i, Vector3.zero);
            parts[i].AddComponent<MoreMarker>();
            Child(parts[i], "StartPoint", new Vector3(0f, 0f, -5f));
            Child(parts[i], "EndPoint", new Vector3(3f, 0f, 20f + 10f * i), 15f);
            PartScript part = parts[i].AddComponent<PartScript>();
            part.Difficulty = 3 * i;
            part.WayPoints = Child(parts[i], "WaypointSystem", Vector3.zero).gameObject.AddComponent<VisualWaypoints>();
        }
        GameObject builder = NewInactive("BigBuilder", new Vector3(500f, 0f, 0f));
        var big = builder.AddComponent<RandomGeneratorBig>();
        (big.StartPiece, big.Parts) = (start, parts);
        builder.SetActive(true);
        // The list is cleared after the builder wakes, so only objects created from the game start
        // on are counted.
        MoreMarker.Woken.Clear();

        StartGame();
        // The first piece laid sits at the builder's position, x 500, and ten pieces follow each
        // other exit to entry.
        AssertChain(MoreMarker.Woken, new Vector3(500f, 0f, 0f));

        // A destroyed piece's slot gets a new piece on the next physics step, by difficulty: from
        // the roll (0 to 49) down, the part of 3 is met before the part of 0, but for rolls under 3.
        for (int i = 1; i <= 5; i++)
        {
            // Pieces 1 to 5 are destroyed one per 0.1 s, so each slot is refilled before the next
            // goes. Ten original pieces plus five replacements make fifteen.
            Object.Destroy(MoreMarker.Woken[i].gameObject);
            Wait(0.1f);
        }
        Assert.Equal(15, MoreMarker.Woken.Count);
        Assert.Contains(MoreMarker.Woken.GetRange(10, 5), t => t.name == "BigPart1(Clone)");
        AssertNoExceptions();
    }

    [Fact]
    public void RandomGeneratorLvl_LaysTenOfTheLevelSectionsEndToEndOnGameStart_BothRacersRunThem()
    {
        // The racers' track comes from this builder alone, from the scene's start piece on.
        GameObject small = Find("RandomGenerator");
        GameObject start = small.GetComponent<RandomGeneratorSmall>().StartPiece;
        // The scene's own builder is disabled before the new one wakes, and its start piece
        // becomes the start of the new chain.
        small.SetActive(false);
        Wait(0.1f);
        // Every level section template gets a marker, so copies of any of them are recorded.
        foreach (Transform template in Find("LevelSections").transform)
        {
            template.gameObject.AddComponent<MoreMarker>();
        }
        start.AddComponent<MoreMarker>();
        GameObject builder = NewInactive("LvlBuilder", Vector3.zero);
        builder.AddComponent<RandomGeneratorLvl>().StartPiece = start;
        builder.SetActive(true);
        MoreMarker.Woken.Clear();

        StartGame("Button - Start 2");
        AssertChain(MoreMarker.Woken, Vector3.zero);
        // Pieces 1 to 9 are copies whose names begin with one of the section families. Piece 0 is
        // the start.
        Assert.All(MoreMarker.Woken.GetRange(1, 9), t => Assert.Matches("^(LV|TDM|ET|LB)_.*\\(Clone\\)$", t.name));
        // The start piece is left out of the sum. Each racer's path must hold exactly as many
        // splines as the nine laid sections' waypoint paths.
        int laid = MoreMarker.Woken.GetRange(1, 9).Sum(t => t.GetComponent<PartScript>().WayPoints.SplinePath.GetListSize());
        Assert.All(GM.GetPlayers(), racer => Assert.Equal(laid, racer.movement._splinePath.GetListSize()));
        Wait(3f);
        // After 3 s both racers have moved onto their first spline.
        Assert.All(GM.GetPlayers(), racer => Assert.False(racer.movement._splinePath.IsBeforeFirstSpline));
        AssertNoExceptions();
    }

    /// <summary>
    /// There must be exactly ten pieces, the first at origin. Each piece's StartPoint must lie on
    /// the previous EndPoint and face the same way. For example, after the start's exit at z 30
    /// yawed 20 degrees, the next piece is turned 20 degrees and its origin lies 5 ahead of that
    /// exit.
    /// </summary>
    static void AssertChain(List<Transform> pieces, Vector3 origin)
    {
        Assert.Equal(10, pieces.Count);
        Near(origin, pieces[0].position);
        for (int i = 1; i < pieces.Count; i++)
        {
            Transform exit = pieces[i - 1].Find("EndPoint");
            Near(exit.position, pieces[i].Find("StartPoint").position);
            Near(exit.forward, pieces[i].forward);
        }
    }

    /// <summary>
    /// Builds an inactive section with a trigger box 40 wide, 2 high and 2 deep at its origin and a
    /// single end point 40 ahead. The caller can set fields before it wakes.
    /// </summary>
    internal static LevelSection Section(string name, int difficulty, Vector3 position)
    {
        GameObject go = NewInactive(name, position);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(40f, 2f, 2f);
        LevelSection section = go.AddComponent<LevelSection>();
        section.Difficulty = difficulty;
        section.EndPointArr = new[] { Child(go, "End", new Vector3(0f, 0f, 40f)) };
        return section;
    }

    /// <summary>
    /// Each template is marked as a prefab and activated. The manager is created inactive so that
    /// its section array is filled before it wakes.
    /// </summary>
    internal static LevelManager Manager(params LevelSection[] templates)
    {
        foreach (LevelSection t in templates)
        {
            Host.MarkPrefab(t.gameObject);
            t.gameObject.SetActive(true);
        }
        GameObject go = NewInactive("LevelManager", Vector3.zero);
        LevelManager manager = go.AddComponent<LevelManager>();
        manager.LevelSectionsArr = templates;
        go.SetActive(true);
        return manager;
    }

    /// <summary>
    /// The test expects each section's weight to be 3 minus its difficulty gap. At difficulty 5,
    /// "Five" weighs 3, "Four" 2, and "Eight" and "Ten" 0. That gives shares of 600 and 400 out of
    /// 1000 draws, each checked within ±60.
    /// </summary>
    [Fact]
    public void LevelManager_WeighsSectionsByThreeMinusTheDifficultyGap()
    {
        LevelManager manager = Manager(Section("Five", 5, Vector3.zero), Section("Four", 4, Vector3.zero),
            Section("Eight", 8, Vector3.zero), Section("Ten", 10, Vector3.zero));
        Wait(0.1f);
        manager.CurrentDifficulty = 5;
        var counts = new Dictionary<string, int> { ["Five"] = 0, ["Four"] = 0, ["Eight"] = 0, ["Ten"] = 0 };
        for (int i = 0; i < 1000; i++) counts[manager.GetRandomSection().name]++;
        Assert.InRange(counts["Five"], 540, 660);
        Assert.InRange(counts["Four"], 340, 460);
        Assert.Equal(0, counts["Eight"] + counts["Ten"]);
    }

    /// <summary>
    /// All four behaviours are checked after one frame and again after a full second.
    /// </summary>
    [Fact]
    public void SmallScripts_MoveScaleBobAndTurn()
    {
        Transform bouncy = new GameObject("Bouncy").AddComponent<Bouncy>().transform;
        Transform camera = new GameObject("CameraControl").AddComponent<CameraControl>().transform;
        GameObject runner = NewInactive("TestRun", Vector3.zero);
        runner.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        runner.AddComponent<TestRun>();
        runner.SetActive(true);
        Transform pickup = new GameObject("PickUpVisual").AddComponent<PickUpVisual>().transform;
        Wait(1f / 60f);
        // After one sixtieth of a second the pickup bobs at 0.25 + sin(5t)/20 and has turned 2
        // degrees. After a full second it has turned 120 degrees, which is 120 degrees per second.
        Near(new Vector3(0f, 0.25f + Mathf.Sin(Time.realtimeSinceStartup * 5f) / 20f, 0f), pickup.position, 0.001f);
        Assert.Equal(2f, pickup.rotation.eulerAngles.y, 2);
        Wait(1f - 1f / 60f);
        float s = 20f + Mathf.Sin(Time.time * 7f) * 2f;
        Near(new Vector3(s, s * 0.75f, 10f), bouncy.localScale, 0.001f);
        Near(new Vector3(0f, 0f, 5f), camera.position);
        // The runner moves along its own forward. Yawed 90 degrees, it ends near x 10 after a
        // second.
        Near(new Vector3(10f, 0f, 0f), runner.transform.position, 0.05f);
        Assert.Equal(120f, pickup.rotation.eulerAngles.y, 1);

        GameObject effect = new GameObject("Effect");
        ParticleSystem outer = effect.AddComponent<ParticleSystem>();
        ParticleSystem inner = Child(effect, "Sparks", Vector3.zero).gameObject.AddComponent<ParticleSystem>();
        inner.gravityModifier = 1f;
        // Rescaling by 2 doubles the start speed and start size of the effect's particle systems,
        // and also doubles the child's gravity modifier from 1 to 2.
        effect.AddComponent<ParticleScaler>().ReScale(2f);
        Assert.Equal(10f, outer.startSpeed);
        Assert.Equal(2f, inner.startSize);
        Assert.Equal(2f, inner.gravityModifier);

        // A parameter only counts when both its name and its type match.
        Animator deer = Racer.deerAnimator;
        Assert.True(deer.HasParameterOfType("Run", ParamType.Bool));
        Assert.True(deer.HasParameterOfType("RunningSpeed", ParamType.Float));
        Assert.False(deer.HasParameterOfType("Run", ParamType.Float));
        Assert.False(deer.HasParameterOfType("Fly", ParamType.Bool));
    }

    /// <summary>
    /// The obstacle template has no gravity, so its velocity stays as launched. The monster moves
    /// at 10 along +z, and the launcher is yawed 90 degrees so that it faces +x.
    /// </summary>
    [Fact]
    public void BossProjectileLauncherOld_ShootsEachRateWithTheParentsVelocity()
    {
        GameObject obstacle = new GameObject("OldObstacle");
        obstacle.AddComponent<Rigidbody>().useGravity = false;
        obstacle.AddComponent<MoreMarker>();
        Host.MarkPrefab(obstacle);
        GameObject monster = NewInactive("OldMonster", Vector3.zero);
        monster.AddComponent<TestRun>().velocity = 10f;
        GameObject launcherObject = Child(monster, "OldLauncher", Vector3.zero, 90f).gameObject;
        BossProjectileLauncherOld launcher = launcherObject.AddComponent<BossProjectileLauncherOld>();
        launcher.LaunchPoint = Child(launcherObject, "LaunchPoint", new Vector3(0f, 2f, 0f)).gameObject;
        launcher.Obstacles = new[] { obstacle };
        launcher.LaunchingRate = 0.5f;
        launcher.LaunchingVelocity = 50f;
        monster.SetActive(true);
        MoreMarker.Woken.Clear();

        // At a rate of 0.5, shots come at about 0.5 s and 1.0 s: none by 0.4 s, two by 1.1 s.
        Wait(0.4f);
        Assert.Empty(MoreMarker.Woken);
        Wait(0.7f);
        Assert.Equal(2, MoreMarker.Woken.Count);
        // The velocity is 50 along the launcher's forward (+x) plus the parent's 10 along +z.
        Near(new Vector3(50f, 0f, 10f), MoreMarker.Woken[1].GetComponent<Rigidbody>().velocity, 0.1f);
    }

    /// <summary>
    /// xUnit creates a new class instance for each test, so these counters start at zero every
    /// time.
    /// </summary>
    int _first, _second;
    void First() => _first++;
    void Second() => _second++;

    /// <summary>
    /// First is removed through a new delegate built from the same method, which works because
    /// removal compares delegates by equality. The first call reaches both handlers (1,1), the
    /// second only Second (1,2), and the third none. Unknown names are tolerated both when raised
    /// and when removed from.
    /// </summary>
    [Fact]
    public void EventManager_SeveralHandlersEqualDelegateRemovalAndSeparateTablesByType()
    {
        EventManager.AddEvent("More.Event", First);
        EventManager.AddEvent("More.Event", Second);
        EventManager.Invoke("More.Event");
        EventManager.RemoveEvent("More.Event", new StandardEvent(First));
        EventManager.Invoke("More.Event");
        EventManager.RemoveEvent("More.Event", new StandardEvent(Second));
        EventManager.Invoke("More.Event");
        EventManager.Invoke("More.Nobody");
        EventManager.RemoveEvent("More.Nobody", new StandardEvent(First));
        Assert.Equal((1, 2), (_first, _second));

        // Each delegate signature has its own table under the same name. The float call reaches
        // only the float handler, the two-float call finds no handler, the int call reaches only
        // the int handler and the plain call only the plain one.
        string got = "";
        StandardEvent plain = () => got += "plain ";
        StandardEvent<float> single = v => got += "float " + v + " ";
        StandardEvent<int> integer = v => got += "int " + v + " ";
        EventManager.AddEvent("More.Typed", plain);
        EventManager<float>.AddEvent("More.Typed", single);
        EventManager<int>.AddEvent("More.Typed", integer);
        EventManager<float>.Invoke("More.Typed", 3f);
        EventManager<float, float>.Invoke("More.Typed", 1f, 2f);
        EventManager<int>.Invoke("More.Typed", 7);
        EventManager.Invoke("More.Typed");
        Assert.Equal("float 3 int 7 plain ", got);
        EventManager.RemoveEvent("More.Typed", plain);
        EventManager<float>.RemoveEvent("More.Typed", single);
        EventManager<int>.RemoveEvent("More.Typed", integer);
    }
}

/// <summary>Seed 2: nothing in the way for about 6 s.</summary>
public class MoreTestsSeed2 : GameTest
{
    /// <summary>
    /// Seed 2 lays a track that is clear ahead for roughly the first six seconds.
    /// </summary>
    public MoreTestsSeed2() : base(2) { }

    [Fact]
    public void LevelManager_EnteredSectionSpawnsTheNextAndDropsThePassedOne()
    {
        // A single template, "Next", of difficulty 0. The first section is placed 60 ahead, and
        // its end point lies 40 beyond that.
        LevelManager manager = MoreTests.Manager(MoreTests.Section("Next", 0, Vector3.zero));
        manager.DeleteDistance = 20f;
        LevelSection first = MoreTests.Section("First", 0, new Vector3(0f, 0f, 60f));
        first.gameObject.SetActive(true);
        StartGame();
        Wait(1f);
        Assert.Same(first, manager.CurrentSection);
        GameObject next = Find("Next(Clone)");
        // Entering the first section lays "Next" at its end: 60 + 40 = 100.
        MoreTests.Near(new Vector3(0f, 0f, 100f), next.transform.position);
        // A second racer entering it does not make it Current again and lay the next pieces twice.
        GameObject second = new GameObject("Second") { tag = "Player" };
        second.transform.position = first.transform.position + Vector3.up;
        second.AddComponent<BoxCollider>();
        second.AddComponent<Rigidbody>().useGravity = false;
        Wait(0.1f);
        // Only one copy exists after the second racer enters.
        Assert.Single(UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects(), o => o.name == "Next(Clone)");
        Object.Destroy(second);
        Wait(2.2f);
        Assert.Same(next.GetComponent<LevelSection>(), manager.CurrentSection);
        // These checks use Unity's overloaded equality, which reports a destroyed object as null.
        // Assert.Null would not use it.
        Assert.True(first != null);
        // The passed section is still there when the racer enters "Next" and gone 0.8 s later,
        // with DeleteDistance set to 20 above.
        Wait(0.8f);
        Assert.True(first == null);
        AssertNoExceptions();
    }

    /// <summary>
    /// Forward speed is the z part of the racer's forward velocity.
    /// </summary>
    static float Speed => Racer.movement.GetForwardVelocity().z;

    /// <summary>
    /// The base speed is about 20. A 1.5 multiplier brings it to 27–32, a timed 2 for 1 s to 36–42,
    /// and a 0.4 multiplier to 6–10. The trail shows only while a boost multiplier is active.
    /// </summary>
    [Fact]
    public void SpeedEvents_MultiplyBoostForATimeAndReset()
    {
        StartGame();
        GameObject trail = Racer.movement.SpeedBoostTrail;
        EventManager<float>.Invoke("PlayerSpeedMult0", 1.5f);
        Assert.True(trail.activeSelf);
        Wait(1f);
        Assert.InRange(Speed, 27f, 32f);
        EventManager.Invoke("PlayerSpeedResetter0");
        Assert.False(trail.activeSelf);
        Wait(1f);
        Assert.InRange(Speed, 18f, 21.5f);

        EventManager<float, float>.Invoke("PlayerTimedSpeedMult0", 2f, 1f);
        Assert.True(trail.activeSelf);
        Wait(0.9f);
        Assert.InRange(Speed, 36f, 42f);
        Assert.True(trail.activeSelf);
        // At 1.9 s the 1 s timed boost has ended, so the trail is off and the speed is back near
        // the base.
        Wait(1f);
        Assert.False(trail.activeSelf);
        Assert.InRange(Speed, 18f, 22f);

        // Slowed by a timed multiplier, the racer runs at its lower target and is not taken as stuck.
        int stuck = 0;
        StandardEvent onStuck = () => stuck++;
        EventManager.AddEvent("PlayerStartStuck0", onStuck);
        EventManager<float, float>.Invoke("PlayerTimedSpeedMult0", 0.4f, 1f);
        Wait(0.9f);
        Assert.Equal(0, stuck);
        Assert.InRange(Speed, 6f, 10f);
        EventManager.RemoveEvent("PlayerStartStuck0", onStuck);
        AssertNoExceptions();
    }

    [Fact]
    public void Confusion_ReversesSteeringUntilConfusedDuration()
    {
        StartGame();
        Do("axis 0Horizontal 1", "wait 0.1");
        // This records the sign normal steering produces, for comparison later.
        float normal = Racer.movement.SidewaysInput;
        Do("axis 0Horizontal 0", "wait 0.3");
        // The confusion lasts 2 s from the event.
        Racer.movement.ConfusedDuration = 2f;
        EventManager.Invoke("PlayerStartConfused0");
        Assert.Equal("Reversed controls!", TextOf("HUD_Instruction"));
        float x = Racer.transform.position.x;
        Do("axis 0Horizontal 1", "wait 0.3");
        Assert.Equal(-normal, Racer.movement.SidewaysInput);
        // With the input reversed, the racer drifts in x toward the sign of the normal input. That
        // is the opposite of how it moves without confusion.
        Assert.True((Racer.transform.position.x - x) * normal > 0.3f);
        Do("axis 0Horizontal 0", "wait 1.6");
        // At 1.9 s the instruction is hidden; at 2.1 s, past the 2 s duration, it reads "Normal
        // controls!".
        Assert.Null(Find("HUD_Instruction"));
        Do("wait 0.2");
        Assert.Equal("Normal controls!", TextOf("HUD_Instruction"));
        Do("axis 0Horizontal 1", "wait 0.1");
        Assert.Equal(normal, Racer.movement.SidewaysInput);
    }
}

/// <summary>Seed 3: an obstacle across the track at z 115.</summary>
public class MoreTestsSeed3 : GameTest
{
    /// <summary>
    /// Seed 3 lays an obstacle across the track.
    /// </summary>
    public MoreTestsSeed3() : base(3) { }

    /// <summary>
    /// Counters for the stuck and ghost-ended events, fresh for each test.
    /// </summary>
    int _stuck, _ended;
    void Stuck() => _stuck++;
    void Ended() => _ended++;

    [Fact]
    public void GhostMode_RunsThroughObstaclesThenTurnsBack()
    {
        StartGame();
        // From z 100 on, so that the ghost runs through the obstacle at z 155.
        Wait(2f);
        EventManager.AddEvent("PlayerStartStuck0", Stuck);
        EventManager.AddEvent("PlayerEndGhost0", Ended);
        // Both the float event and the plain event are raised under the same name. Because the
        // tables are separate, each reaches only its own handlers.
        EventManager<float>.Invoke("GhostMode0", 4.5f);
        EventManager.Invoke("GhostMode0");
        Renderer deer = Racer.transform.Find("Deer").GetComponent<Renderer>();
        Renderer squirrel = Racer.transform.Find("Squirrel/Squirrel_A/Squirrel_A").GetComponent<Renderer>();
        Assert.Same(Racer.movement.GhostShader, deer.material.shader);
        Assert.Same(Racer.movement.GhostShader, squirrel.material.shader);
        Assert.Equal("GHOOOoossst!", TextOf("HUD_Instruction"));
        Assert.True(Find("BorderOverlay").activeSelf);
        Color shown = Find("BorderOverlay").GetComponent<Image>().color;
        Assert.Equal((1f, 1f, 1f), (shown.r, shown.g, shown.b));

        // A new overlay over the shown one: the old one fades out in 0.3 s, then the new one shows.
        Wait(1f);
        EventManager.Invoke("GhostMode0");
        Wait(0.33f);
        Assert.Null(Find("BorderOverlay"));
        Wait(0.1f);
        Assert.True(Find("BorderOverlay").activeSelf);

        // Counting from the event, 1 + 0.33 + 0.1 + 2.87 = 4.3 s is still inside the 4.5 s ghost
        // time. The racer has passed z 165 without getting stuck, and at 4.7 s the ghost has ended
        // exactly once.
        Wait(2.87f);
        Assert.True(Racer.transform.position.z > 165f);
        Assert.Equal((0, 0), (_stuck, _ended));
        Wait(0.4f);
        Assert.Equal(1, _ended);
        Assert.Equal(("Diffuse", "Diffuse"), (deer.material.shader.name, squirrel.material.shader.name));
        // The overlay fades out over a second, then stays hidden.
        Assert.True(Find("BorderOverlay").activeSelf);
        Wait(1f);
        Assert.Null(Find("BorderOverlay"));

        // Once the ghost has ended, a rock 8 ahead makes the racer stuck once, and no overlay
        // comes back.
        MoreTests.Rock(8f);
        Wait(1f);
        Assert.Equal(1, _stuck);
        Assert.Null(Find("BorderOverlay"));
        EventManager.RemoveEvent("PlayerStartStuck0", Stuck);
        EventManager.RemoveEvent("PlayerEndGhost0", Ended);
        AssertNoExceptions();
    }

    [Fact]
    public void GhostMode_OnlyTheGhostRacerPassesThroughObstacles()
    {
        // Two racers are started, and only racer 0's stuck event is counted.
        StartGame("Button - Start 2");
        EventManager.AddEvent("PlayerStartStuck0", Stuck);
        // Racer 1 turns ghost; racer 0 still meets the obstacle at z 155.
        EventManager<float>.Invoke("GhostMode1", 10f);
        Wait(6f);
        Assert.Equal(1, _stuck);
        EventManager.RemoveEvent("PlayerStartStuck0", Stuck);
        AssertNoExceptions();
    }
}
