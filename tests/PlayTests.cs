/*
 * Plays whole runs of the booted scene, one seed per class, so that each seed's laid track puts
 * its obstacles, traps, pits and pickups where the tests expect them. The tests check racer
 * movement, sections, pickups, boss stages and sounds, and the path and launch math. PlayTestBase
 * gives them accessors for racer 0 and the boss, Until for stepping frames, and FireAt for aiming
 * a nut at a boss part. Input goes through typed commands and time through host frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 5-12 played through the start's scene; a class a seed.</summary>
public abstract class PlayTestBase : GameTest
{
    protected PlayTestBase(int seed) : base(seed) { }

    /// <summary>Runs frames until done holds or the time is up; returns done.</summary>
    protected static bool Until(float seconds, Func<bool> done)
    {
        // At most seconds × 60 frames run, and done is checked before each one; Until(2f, …) runs
        // at most 120 frames. The final call reports the state after the last frame.
        for (int i = 0; i < seconds * 60f && !done(); i++)
        {
            Host.Frame();
        }
        return done();
    }

    protected static PlayerStates State => Racer.behaviour.PlayerState;

    protected static Rigidbody Body => Racer.transform.GetComponent<Rigidbody>();

    protected static BossBehaviour Boss => GM.Boss.behaviour;

    protected static BossPart Part(string handle) => GM.Boss.transform.Find(handle).GetComponent<BossPart>();

    /// <summary>
    /// The children of the scene's RandomGenerator are the laid sections, not counting the start
    /// piece.
    /// </summary>
    protected static Transform Track => Find("RandomGenerator").transform;

    protected static void FireAt(string handle)
    {
        // The part's world position is projected to screen pixels and divided by the canvas scale
        // factor, giving canvas units for the aim. A single nut is then fired.
        Racer.behaviour.AimingPoint = GM.Cam.camera.WorldToScreenPoint(Part(handle).transform.position) / GM.Cam.canvas.scaleFactor;
        Do("press 0Fire", "wait 0.1");
    }
}

public class PlayStraightStartTests : PlayTestBase
{
    /// <summary>
    /// Seed 3 puts an obstruction across a straight start.
    /// </summary>
    public PlayStraightStartTests() : base(3) { }

    [Fact]
    public void RacerFollowsTheLaidPathSteersIsHeldAtTheEdgeJumpsCrouchesAndSlows()
    {
        StartGame();
        SplineTween path = Racer.movement._splinePath;
        // The path is built from all laid sections' splines. It starts before its first spline,
        // and after 3 s one spline has been consumed.
        int laid = Track.Cast<Transform>().Sum(s => s.GetComponent<PartScript>().WayPoints.SplinePath.GetListSize());
        Assert.True(path.IsBeforeFirstSpline);
        Assert.Equal(laid, path.GetListSize());
        Do("wait 3");
        Assert.False(path.IsBeforeFirstSpline);
        Assert.Equal(laid - 1, path.GetListSize());
        // The racer faces within 5 degrees of the first straight's direction.
        Assert.True(Vector3.Angle(Racer.transform.forward, path.GetStraight(0)) < 5f);

        Vector3 right = Racer.transform.right;
        Do("axis 0Horizontal 1", "wait 0.2", "axis 0Horizontal 0");
        Assert.True(Vector3.Dot(Body.velocity, right) < -2f, "axis +1 pushes along -right");
        Do("hold LeftArrow", "wait 0.4");
        Assert.True(Vector3.Dot(Body.velocity, right) > 2f, "LeftArrow is input -1");
        Do("release LeftArrow", "hold RightArrow", "wait 0.4", "release RightArrow");
        Assert.True(Vector3.Dot(Body.velocity, right) < -2f, "RightArrow is input +1");

        // Steering held for 2 s dies out past the track's edge (8) before the ground's (20); steering back is not limited.
        Do("axis 0Horizontal 1", "wait 2");
        // After two seconds of steering, the racer stops 12–18 to the right side of path point 0,
        // with its sideways speed nearly spent.
        Assert.InRange(Vector3.Dot(Racer.transform.position - path.GetPoint(0f), right), -18f, -12f);
        Assert.InRange(Vector3.Dot(Body.velocity, right), -1f, 0f);
        Do("axis 0Horizontal -1", "wait 0.2", "axis 0Horizontal 0");
        Assert.True(Vector3.Dot(Body.velocity, right) > 10f);

        // Both the Jump action and Space lift the racer above y 0.5 within 0.15 s, and it lands
        // and runs again within 2 s.
        Do("press 0Jump", "wait 0.15");
        Assert.Equal(PlayerStates.Jumping, State);
        Assert.True(Racer.transform.position.y > 0.5f);
        Assert.True(Until(2f, () => State == PlayerStates.Running && Racer.movement.IsGrounded));
        Do("press Space", "wait 0.15");
        Assert.Equal(PlayerStates.Jumping, State);
        Assert.True(Until(2f, () => State == PlayerStates.Running));

        CapsuleCollider capsule = Racer.transform.GetComponent<CapsuleCollider>();
        Do("hold 0Crouch", "wait 0.1");
        Assert.Equal(PlayerStates.Crouching, State);
        // Crouching halves the capsule height from 2 to 1; standing restores it.
        Assert.Equal(1f, capsule.height);
        Do("release 0Crouch", "wait 0.1");
        Assert.Equal(PlayerStates.Running, State);
        Assert.Equal(2f, capsule.height);

        Do("axis 0Slow 1", "wait 1");
        // Full slowing brings forward speed to 2–8 within a second; releasing it brings the speed
        // back above 15.
        Assert.InRange(Racer.movement.GetForwardVelocity().z, 2f, 8f);
        Do("axis 0Slow 0", "wait 1");
        Assert.True(Racer.movement.GetForwardVelocity().z > 15f);

        // Past the ground's edge nothing is below: the racer is in the air and cannot jump.
        Racer.transform.position += right * 30f;
        // Moved 30 sideways, the racer is not grounded, so the jump does not start.
        Do("wait 0.1", "press 0Jump", "wait 0.05");
        Assert.False(Racer.movement.IsGrounded);
        Assert.NotEqual(PlayerStates.Jumping, State);
        AssertNoExceptions();
    }

    [Fact]
    public void RacerGetsStuckOnTheObstructionAndFreesItself()
    {
        int stuck = 0;
        EventManager.AddEvent("PlayerStartStuck0", () => stuck++);
        StartGame();
        // The stuck event comes within 6 s, with the racer at z 150–154.5, just short of the
        // obstruction. Within 3 more seconds it is past z 157 at full speed, with gravity on and
        // still alive.
        Assert.True(Until(6f, () => stuck > 0));
        Assert.InRange(Racer.transform.position.z, 150f, 154.5f);
        Assert.True(Until(3f, () => Racer.transform.position.z > 157f && Racer.movement.GetForwardVelocity().z > 15f));
        Assert.True(Body.useGravity);
        Assert.NotEqual(PlayerStates.Dead, State);
        AssertNoExceptions();
    }

    [Fact]
    public void LaunchedObstaclesComeToRestOnTheTrackAheadAndTheRacerKeepingItsLineRunsIntoOne()
    {
        bool hitObstacle = false;
        // A hit counts only if a launched obstacle copy lies within 3 of the racer at the moment
        // of the hit event.
        StandardEvent onHit = () => hitObstacle |= SceneManager.GetActiveScene().GetRootGameObjects()
            .Any(o => o.name == "BossObstacle(Clone)" && Vector3.Distance(o.transform.position, Racer.transform.position) < 3f);
        EventManager.AddEvent("PlayerHitObject0", onHit);
        try
        {
            StartGame();
            Boss.ActionState = BossActionStates.Shoot;
            Assert.True(Until(3f, () => Find("BossObstacle(Clone)") != null));
            Assert.True(Find("launcher_shot") != null);
            Rigidbody obstacle = Find("BossObstacle(Clone)").GetComponent<Rigidbody>();
            // The obstacle comes down below y 0.6 and then settles within 10 of where it landed.
            // It stays inside the track width, more than 20 ahead of the racer.
            Assert.True(Until(4f, () => obstacle.transform.position.y < 0.6f));
            Vector3 landed = obstacle.transform.position;
            Assert.True(Until(2f, () => obstacle.velocity == Vector3.zero));
            Vector3 rest = obstacle.transform.position;
            Assert.True(Vector3.Distance(landed, rest) < 10f, "landed at " + landed + ", rests at " + rest);
            // The track runs straight along z here.
            Assert.InRange(rest.x, -GameScene.TrackWidth / 2f, GameScene.TrackWidth / 2f);
            Assert.True(rest.z > Racer.transform.position.z + 20f, "rests at " + rest + ", racer at " + Racer.transform.position);
            Do("wait 1");
            // A further second without movement shows it is at rest.
            Assert.Equal(rest, obstacle.transform.position);
            Assert.True(Until(8f, () => hitObstacle));
            AssertNoExceptions();
        }
        finally
        {
            // The handler is removed even when an assertion above fails.
            EventManager.RemoveEvent("PlayerHitObject0", onHit);
        }
    }
}

public class PlayTrapStartTests : PlayTestBase
{
    /// <summary>
    /// Seed 1 puts a bear trap on the racer's way.
    /// </summary>
    public PlayTrapStartTests() : base(1) { }

    [Fact]
    public void TrackIsLaidEndToEndFromTemplatesByDifficultyWithFoliageOnCopiesOnly()
    {
        // Foliage areas deeper than wide: the bushes' cells are still laid out across and along.
        foreach (RandomFoliage foliage in Find("LevelSections").GetComponentsInChildren<RandomFoliage>(true))
        {
            // The foliage areas are resized on the templates before the 0.1 s wait below.
            foliage.Size = new Vector2(40f, 100f);
        }
        Do("wait 0.1");
        Transform templates = Find("LevelSections").transform;
        Transform exit = Find("Start(Clone)").transform.Find("EndPoint");
        // Nineteen laid sections plus the start piece make twenty.
        Assert.Equal(20, Track.childCount + 1);
        int bushes = 0;
        foreach (Transform section in Track)
        {
            Assert.EndsWith("(Clone)", section.name);
            Transform template = templates.Find(section.name.Replace("(Clone)", ""));
            Assert.InRange(template.GetComponent<PartScript>().Difficulty, 0, 4);
            Transform first = section.Find("WaypointSystem").GetChild(0);
            // Each section's first waypoint sits on the previous exit within 0.01 and faces within
            // half a degree of it. That section's exit then becomes the reference for the next.
            Assert.True(Vector3.Distance(first.position, exit.position) < 0.01f, section.name + " starts on the last exit");
            Assert.True(Vector3.Angle(first.forward, exit.forward) < 0.5f);
            exit = section.Find("WaypointSystem/EndPoint(Clone)");
            Assert.Contains(section.Cast<Transform>(), c => c.name == "Tree(Clone)");
            bushes += section.Cast<Transform>().Count(c => c.name == "Bush(Clone)");
        }
        Assert.True(bushes > 0);
        // No copies appear under the templates, so trees and bushes are added to the laid copies
        // only.
        Assert.DoesNotContain(templates.Cast<Transform>().SelectMany(t => t.Cast<Transform>()), c => c.name.Contains("(Clone)"));
        AssertNoExceptions();
    }

    [Fact]
    public void BearTrapHoldsTheRacerForItsTimeThenGivesBackItsState()
    {
        StartGame();
        // Crouch is held once the racer is past z 140. It is trapped within a second, held in
        // place for 0.8 s, released within 0.5 s more, back in the crouching state it had before.
        Assert.True(Until(5f, () => Racer.transform.position.z > 140f));
        Do("hold 0Crouch");
        Assert.True(Until(1f, () => State == PlayerStates.Trapped));
        Assert.True(Find("bear_trap") != null);
        Vector3 held = Racer.transform.position;
        Do("wait 0.8");
        Assert.Equal(PlayerStates.Trapped, State);
        Assert.True(Vector3.Distance(held, Racer.transform.position) < 0.05f);
        Assert.True(Until(0.5f, () => State != PlayerStates.Trapped));
        Assert.Equal(PlayerStates.Crouching, State);
        Do("wait 0.3");
        Assert.True(Racer.transform.position.z > held.z + 2f);

        // Laid again in the racer's way, the same trap holds for its whole time; a racer killed in it stays dead.
        Boss.SpeedState = BossSpeedStates.Still;
        Assert.True(Until(1f, () => Racer.transform.position.z > held.z + 6f));
        Find("BearTrap").transform.position = Racer.transform.position + Racer.transform.forward * 3f;
        Assert.True(Until(0.2f, () => State == PlayerStates.Trapped));
        Do("wait 0.8");
        Assert.Equal(PlayerStates.Trapped, State);
        // A racer flattened while trapped is still dead half a second later; the trap's release
        // does not give back its old state.
        Racer.behaviour.Kill(KillingMethods.Flatten);
        Do("wait 0.5");
        Assert.Equal(PlayerStates.Dead, State);
        AssertNoExceptions();
    }
}

public class PlayPitStartTests : PlayTestBase
{
    /// <summary>
    /// Seed 6 puts a pit on the racer's way, which kills it at z 157–163.
    /// </summary>
    public PlayPitStartTests() : base(6) { }

    [Fact]
    public void PitKillsTheRacer()
    {
        // No thrown obstacle in the way.
        Boss.ShootingChance_Shooter = 0f;
        StartGame();
        Assert.True(Until(6f, () => GM.GameState == GameStates.GameOver));
        Assert.Equal(PlayerStates.Dead, State);
        Assert.InRange(Racer.transform.position.z, 157f, 163f);
        AssertNoExceptions();
    }
}

public class PlayPickupStartTests : PlayTestBase
{
    /// <summary>
    /// Seed 20 lays a tree sap pickup in the first section and a nut pickup in the second.
    /// </summary>
    public PlayPickupStartTests() : base(20) { }

    [Fact]
    public void TreeSapAndNutPickupsAddTheirAmountOnce()
    {
        // The wait lets the track be laid before the pickups are looked up. Their references turn
        // null, by Unity's equality, once the pickups are destroyed.
        Do("wait 0.1");
        GameObject sap = Track.GetChild(0).Find("PickUpTreeSap").gameObject;
        GameObject nuts = Track.GetChild(1).Find("PickupNuts").gameObject;
        StartGame();
        Assert.True(Until(6f, () => sap == null));
        Do("wait 0.05");
        // The sap count goes from one to two and shows as two digits. A later nut pickup raises
        // nuts from 20 to 25 without touching the sap.
        Assert.Equal(2, Racer.behaviour.AmountOfTreeSap);
        Assert.Equal("02", TextOf("TreeSap 1"));
        Assert.Equal("Extra Treesap", TextOf("HUD_Instruction"));
        Assert.True(Until(4f, () => nuts == null));
        Assert.True(Find("pickup_nuts") != null);
        Do("wait 0.5");
        Assert.Equal(25, Racer.behaviour.AmountOfNuts);
        Assert.Equal(2, Racer.behaviour.AmountOfTreeSap);
        Assert.Equal("25", TextOf("Nuts 1"));
        Assert.Equal("Extra Pew Pew!", TextOf("HUD_Instruction"));
        AssertNoExceptions();
    }

    [Fact]
    public void ThrownNutCountsDownAndHitsTheAimedLauncherAfterItsFlight()
    {
        List<int> bullets = new List<int>();
        int resets = 0;
        // Each throw raises SetBullet with the nuts left and ResetTime once; one throw from 20
        // gives 19.
        EventManager<int>.AddEvent("SetBullet", bullets.Add);
        EventManager.AddEvent("ResetTime", () => resets++);
        StartGame();
        // A part takes two nuts, so the hit is not a kill (a kill raises no BossHit and no slow).
        BossPart middle = Part("Launcher_M");
        // Aiming upward for 1.9 s points the throw at the middle launcher.
        Do("axis 0AimVertical 1", "wait 1.9", "axis 0AimVertical 0", "press 0Fire", "wait 0.1");
        GameObject nut = Find("Nut(Clone)");
        Assert.Equal("19", TextOf("Nuts 1"));
        Assert.Equal(new[] { 19 }, bullets);
        Assert.Equal(1, resets);
        Do("wait 1.5");
        // The health is still 10 after 1.5 s; the hit comes later and halves it to 5, because a
        // part takes two nuts.
        Assert.Equal(10f, middle.PartHealth);
        Assert.True(Until(1.5f, () => middle.PartHealth < 10f));
        // The damage comes as the nut, thrown up to the launcher, comes down to its height.
        Assert.True(nut != null && Mathf.Abs(nut.transform.position.y - middle.transform.position.y) < 1f);
        Assert.Equal(5f, middle.PartHealth);
        Assert.True(Find("boss_hit") != null);
        Assert.Equal(BossSpeedStates.Slow, Boss.SpeedState);
        AssertNoExceptions();
    }

    [Fact]
    public void DestroyingThePartsAdvancesTheStagesToTheWin()
    {
        List<BossStage> stages = new List<BossStage>();
        EventManager<BossStage>.AddEvent("BossStage", stages.Add);
        StartGame();
        // Each part takes two nuts. After all three launchers are down, the bar is about two
        // thirds of 400, between roughly 266.7 and 306.7.
        RectTransform bar = (RectTransform)Find("HealthBar").transform;
        // Each part takes two nuts.
        FireAt("Launcher_L");
        FireAt("Launcher_L");
        Assert.True(Until(3f, () => !Part("Launcher_L").IsEnabled));
        foreach (string handle in new[] { "Launcher_M", "Launcher_M", "Launcher_R", "Launcher_R" })
        {
            FireAt(handle);
        }
        Do("wait 0.5");
        Assert.InRange(bar.sizeDelta.x, 400f * 2f / 3f, 400f * 2f / 3f + 40f);
        Assert.True(Until(3f, () => Boss.CurrentStage == BossStage.SweeperConstruct));
        Assert.True(Until(5f, () => Boss.CurrentStage == BossStage.Sweeper));
        // In the Sweeper stage, two nuts each on the three launchers and both arms lead to the
        // Deader stage and the win.
        foreach (string handle in new[] { "Launcher_L", "Launcher_M", "Launcher_R", "Arm_L", "Arm_R" })
        {
            FireAt(handle);
            FireAt(handle);
        }
        Assert.True(Until(4f, () => GM.GameState == GameStates.GameWin));
        Assert.Equal(new[] { BossStage.Shooter, BossStage.SweeperConstruct, BossStage.Sweeper, BossStage.Deader }, stages);
        Assert.Equal("YOU WON!", TextOf("BigText"));
        Assert.True(Find("win") != null);
        Assert.Equal(1, PlayerPrefs.GetInt("You beat the boss"));
        Assert.True(Find("AchievementPopup").activeSelf);
        Assert.Equal("Achievement Unlocked\nYou beat the boss", TextOf("AchievementText"));
        Do("wait 1.5");
        // The bar shrinks below 30 within 1.5 s of the win.
        Assert.True(bar.sizeDelta.x < 30f);
        AssertNoExceptions();
    }
}

public class PlayBossTests : PlayTestBase
{
    /// <summary>
    /// Seed 2 leaves the track clear while these boss tests run.
    /// </summary>
    public PlayBossTests() : base(2) { }

    [Fact]
    public void BossEnragesWhenFarBehind()
    {
        StartGame();
        // A boss 210 behind the racer enrages within 0.2 s, shows the caution text and overlay,
        // and plays the enrage clip.
        GM.Boss.transform.position = Racer.transform.position - new Vector3(0f, 0f, 210f);
        Assert.True(Until(0.2f, () => Boss.SpeedState == BossSpeedStates.Enrage));
        Do("wait 0.1");
        Assert.Equal("ENRAGE!", TextOf("CautionText"));
        Assert.True(Find("BorderOverlay").activeSelf);
        AudioSource enrage = GM.Boss.transform.GetComponent<BossSoundManager>().EnrageSettings.source;
        Assert.True(enrage.isPlaying);
        Assert.Equal("boss_enrage", enrage.clip.name);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("", PlayerStates.Dead)]
    [InlineData("hold 0Crouch", PlayerStates.Crouching)]
    [InlineData("press 0Jump", PlayerStates.Jumping)]
    public void SawSweepKillsOnlyARacerThatNeitherCrouchesNorJumps(string dodge, PlayerStates after)
    {
        StartGame();
        // The empty dodge runs as a command line that prints no error.
        Do(dodge, "wait 0.1");
        Boss.ActionState = BossActionStates.Sweep;
        // Turned as on a curve: the racer beside the body, in the saw's reach, is inside the body's world-aligned bounds.
        GM.Boss.transform.rotation = Quaternion.Euler(0f, 20f, 0f);
        // The racer is placed at boss-local (7.5, 0, 3) while keeping its current height, so a
        // jumping racer stays in the air. A crouching or jumping racer survives, and the game
        // stays in OnePlayer.
        Racer.transform.position = GM.Boss.transform.TransformPoint(new Vector3(7.5f, 0f, 3f)) + Vector3.up * Racer.transform.position.y;
        Do("wait 0.05");
        Assert.Equal(after, State);
        Assert.Equal(after == PlayerStates.Dead ? GameStates.GameOver : GameStates.OnePlayer, GM.GameState);
        Assert.True(Find("saw_hit") != null);
        AssertNoExceptions();
    }

    [Fact]
    public void BossCatchingUpFlattensTheRacer()
    {
        StartGame();
        // Full slowing lets the boss catch up within 5 s. It flattens the racer to a y scale of
        // 0.02, with the boss within 8.
        Do("axis 0Slow 1");
        Assert.True(Until(5f, () => GM.GameState == GameStates.GameOver));
        Assert.Equal(PlayerStates.Dead, State);
        Assert.Equal(0.02f, Racer.transform.localScale.y);
        Assert.True(Vector3.Distance(Racer.transform.position, GM.Boss.transform.position) < 8f);
        AssertNoExceptions();
    }

    [Fact]
    public void BossStandsOnRisingGroundAndGoesStraightOnPastItsPath()
    {
        StartGame();
        Transform boss = GM.Boss.transform;
        Assert.True(Until(6f, () => !GM.Boss.movement._splinePath.IsBeforeFirstSpline));
        // Pushed 2 down, the boss is back at ground height within 0.1 s.
        boss.position += Vector3.down * 2f;
        Do("wait 0.1");
        Assert.True(Mathf.Abs(boss.position.y) < 0.01f, "at " + boss.position);

        // Past the last spline it runs on along that spline's direction, here +x.
        Transform start = new GameObject("PathStart").transform, end = new GameObject("PathEnd").transform;
        start.position = boss.position;
        end.position = boss.position + new Vector3(50f, 0f, 0f);
        start.forward = end.forward = boss.forward = Vector3.right;
        GM.Boss.movement._splinePath = new SplineTween();
        // The boss gets a new path with one spline of 50 along +x, and NextSpline moves it onto
        // that spline.
        GM.Boss.movement.SetPathArray(new List<Spline> { new Spline(start, end, 16f) });
        GM.Boss.movement._splinePath.NextSpline();
        Vector3 from = boss.position;
        Do("wait 0.5");
        Vector3 moved = boss.position - from;
        Assert.True(moved.x > 5f && Mathf.Abs(moved.z) < 0.1f, "moved " + moved);
        AssertNoExceptions();
    }

    [Fact]
    public void LaunchersFireNoDelayedShotOnceShootingHasStopped()
    {
        // With a shooting chance of 0, any obstacle seen here could only come from the single
        // Shoot that is ended at once.
        Boss.ShootingChance_Shooter = 0f;
        StartGame();
        Boss.ActionState = BossActionStates.Shoot;
        Boss.ActionState = BossActionStates.None;
        Do("wait 3");
        Assert.Null(Find("BossObstacle(Clone)"));
        AssertNoExceptions();
    }

    [Fact]
    public void DroppedMineSlowsTheBossAndSplats()
    {
        StartGame();
        // The tree sap count starts at one. Dropping a mine uses it, the boss slows on reaching
        // the mine, and the mine's sap child is destroyed.
        Assert.Equal("01", TextOf("TreeSap 1"));
        Do("press 0Mine", "wait 0.1");
        GameObject mine = Find("TreeSapMine(Clone)");
        Assert.True(mine != null);
        Assert.Equal("00", TextOf("TreeSap 1"));
        Transform sap = mine.transform.Find("TreeSap");
        Assert.True(Until(3f, () => Boss.SpeedState == BossSpeedStates.Slow));
        Assert.True(Find("mine_splat") != null);
        Do("wait 0.05");
        Assert.True(sap == null);
        AssertNoExceptions();
    }

    [Fact]
    public void BossPartsTakeDamageOnlyByTheStageRulesAndNotWhileEnraged()
    {
        StartGame();
        BossPart arm = Part("Arm_L"), launcher = Part("Launcher_L");
        // Damage is refused while the boss is enraged. An enabled arm also takes no damage in the
        // starting stage.
        Boss.SpeedState = BossSpeedStates.Enrage;
        launcher.DamagePosition(1f, launcher.transform.position);
        Assert.Equal(10f, launcher.PartHealth);
        Boss.SpeedState = BossSpeedStates.Regular;
        arm.IsEnabled = true;
        arm.DamagePosition(1f, arm.transform.position);
        Assert.Equal(10f, arm.PartHealth);
        Assert.True(Find("Explosion(Clone)") == null);
        // A launcher hit takes 1 health, spawns an explosion and slows the boss. In the Sweeper
        // stage the arm does take damage.
        launcher.DamagePosition(1f, launcher.transform.position);
        Assert.Equal(9f, launcher.PartHealth);
        Assert.True(Find("Explosion(Clone)") != null);
        Assert.Equal(BossSpeedStates.Slow, Boss.SpeedState);
        Boss.CurrentStage = BossStage.Sweeper;
        arm.DamagePosition(1f, arm.transform.position);
        Assert.Equal(9f, arm.PartHealth);
        AssertNoExceptions();
    }
}

public class PlayRuleTests : PlayTestBase
{
    /// <summary>
    /// Seed 3 puts a Straight section among the laid ones.
    /// </summary>
    public PlayRuleTests() : base(3) { }

    [Fact]
    public void SplineTweenQueuesTraversesAndLimitsTowardTheEdge()
    {
        Do("wait 0.1");
        // Copies the first Straight section's splines into a fresh path.
        SplineTween laid = Track.Cast<Transform>().First(s => s.name.Contains("Straight")).GetComponent<PartScript>().WayPoints.SplinePath;
        List<Spline> splines = laid.GetSplines().ToList();
        SplineTween path = new SplineTween();
        path.AddSplines(splines);
        Assert.True(path.IsBeforeFirstSpline);
        // Before the first spline, points come from splines[0]. NextSpline moves onto that spline
        // and leaves one fewer in the queue.
        Assert.Equal(splines[0].GetPoint(0.5f), path.GetPoint(0.5f));
        path.NextSpline();
        Assert.False(path.IsBeforeFirstSpline);
        Assert.Equal(splines.Count - 1, path.GetListSize());

        float length = splines[0].GetLength(), time = 0f;
        // Traverse covers speed × deltaTime. Half the first spline's length leaves time at 0.5.
        Vector3 point = path.Traverse(ref time, 0.5f * length / Time.deltaTime);
        Assert.Equal(0.5f, time, 3);
        Assert.True(Vector3.Distance(splines[0].GetPoint(0.5f), point) < 0.01f);
        float next = splines[1].GetLength();
        // The other half plus a quarter of the next spline carries over: time becomes 0.25 on
        // splines[1] and one more spline leaves the queue.
        point = path.Traverse(ref time, (0.5f * length + 0.25f * next) / Time.deltaTime);
        Assert.Equal(0.25f, time, 3);
        Assert.Equal(splines.Count - 2, path.GetListSize());
        Assert.True(Vector3.Distance(splines[1].GetPoint(0.25f), point) < 0.01f);
        // An empty queue here means the section holds exactly two splines. A huge speed then stops
        // at the last spline's end with time 1.
        Assert.Equal(0, path.GetListSize());
        Assert.Equal(splines[1].End.position, path.Traverse(ref time, 1e5f));
        Assert.Equal(1f, time);

        Vector3 centre = path.GetPoint(0.5f);
        Vector3 side = Vector3.Cross(Vector3.up, path.GetDirection(0.5f, true));
        Transform racer = new GameObject("Probe").transform;
        // Full force within 3 of the centre, then 0.5 at 6, 0.25 at 7 on either side, and 0 at 8
        // and beyond. The direction points toward the probe's side, and the probe's 1 of height
        // does not affect the result.
        foreach (var (offset, force) in new[] { (0f, 1f), (3f, 1f), (6f, 0.5f), (-7f, 0.25f), (8f, 0f), (12f, 0f) })
        {
            racer.position = centre + side * offset + Vector3.up;
            Vector3 direction;
            Assert.Equal(force, path.GetBorderForce(0.5f, racer, out direction), 3);
            if (offset != 0f)
            {
                Assert.True(Vector3.Distance(side * Mathf.Sign(offset), direction) < 0.01f);
            }
        }
    }

    [Theory]
    [InlineData(0f, 0f, 40f, 30f, -9.81f)]
    [InlineData(6f, -5f, 25f, 45f, -9.81f)]
    [InlineData(-3f, 2f, -20f, 30f, -20f)]
    [InlineData(0f, 20f, 10f, 30f, -9.81f)]
    public void LaunchingVelocityLandsOnItsTargetUnderGravity(float x, float y, float z, float angle, float gravity)
    {
        Physics.gravity = new Vector3(0f, gravity, 0f);
        Vector3 target = new Vector3(x, y, z);
        Vector3 v = Common.CalculateLaunchingVelocity(target, angle);
        Vector3 flat = new Vector3(v.x, 0f, v.z);
        // Flight time is horizontal distance over horizontal speed, and the landing point is v·t +
        // ½g·t². For a target 40 ahead on flat ground at 30 degrees with g -9.81, this needs a
        // speed of about 21.3.
        float time = new Vector2(x, z).magnitude / flat.magnitude;
        Vector3 landing = v * time + 0.5f * Physics.gravity * time * time;
        Assert.True(Vector3.Distance(target, landing) < 0.01f, "lands at " + landing);
        float elevation = Mathf.Atan2(v.y, flat.magnitude) * Mathf.Rad2Deg;
        float needed = Mathf.Atan2(y, new Vector2(x, z).magnitude) * Mathf.Rad2Deg;
        // The requested angle is used as given when the target lies below it. Otherwise the launch
        // is steeper than the line to the target; for (0, 20, 10) that line is 63.4 degrees, above
        // the 30 requested.
        if (needed < angle)
        {
            Assert.Equal(angle, elevation, 2);
        }
        else
        {
            Assert.True(elevation > needed, "elevation " + elevation);
        }
    }
}
