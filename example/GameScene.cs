/*
 * Builds the Game scene in code: Boot registers Setup with Host under the scene name and boots it
 * with a seed. Setup first sets which physics layers ignore each other, then makes the prefab
 * templates, marking each through Host.MarkPrefab. Only then does it make the scene objects that
 * take those templates as fields: managers, the camera with its UI canvas, the scene's own racer,
 * the boss and the track. The racer prefab is built before GameManager, the camera and the boss
 * because each holds it as CharacterPrefab. Each track section's nodes, ground and item places
 * come from one list of segment lengths and turns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The game scene as the Unity scene file would hold it, in its plainest form: blank placeholder art
/// and clips. Awake and OnEnable are deferred while Setup runs, so fields are filled after AddComponent.
/// Unity axes: +z forward, +y up; the track starts at the origin and runs along +z.
/// </summary>
public static class GameScene
{
    public const string Name = "Game";

    /// <summary>
    /// Ground tops lie at y 0, so the racer starts 0.05 above the start piece's ground, 40 along
    /// the track and inside that ground's z -70..100.
    /// </summary>
    public static readonly Vector3 RacerPosition = new Vector3(0f, 0.05f, 40f);
    // The boss drives during the 3 s intro at the racer's running speed (20), so it starts 60 back
    // and ends the intro 40 behind the racer, where SkipIntro puts it (StartingPosition): two
    // seconds of running, so a bear trap (1 s) or an obstacle costs ground but is not death.
    public static readonly Vector3 BossPosition = new Vector3(0f, 0f, -60f);
    public static readonly Vector3 BossStartingPosition = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// The camera is 15 up and 30 ahead of the racer, and MainCamera turns it to look back at a
    /// point 1 above the racer.
    /// </summary>
    public static readonly Vector3 CameraPosition = new Vector3(0f, 15f, 70f);
    /// <summary>
    /// TrackWidth goes to each section's VisualWaypoints. GroundWidth is the width of every ground
    /// box, so the ground runs 12 past each edge of the 16-wide track.
    /// </summary>
    public const float TrackWidth = 16f;
    public const float GroundWidth = 40f;

    /// <summary>
    /// Registers Setup under Name, then boots that scene with the seed, which is 1 by default.
    /// </summary>
    public static void Boot(int seed = 1)
    {
        Host.RegisterScene(Name, Setup);
        Host.Boot(Name, seed);
    }

    public static void Setup()
    {
        // The project's physics settings: nuts and mines pass through the racers and each other;
        // the boss's thrown obstacles pass through its own parts, and a ghost racer through them.
        int player = LayerMask.NameToLayer("Player");
        int ghost = LayerMask.NameToLayer("PlayerGhost");
        int nutLayer = LayerMask.NameToLayer("Nut");
        int mineLayer = LayerMask.NameToLayer("Mine");
        Physics.IgnoreLayerCollision(nutLayer, player, true);
        Physics.IgnoreLayerCollision(nutLayer, ghost, true);
        Physics.IgnoreLayerCollision(nutLayer, nutLayer, true);
        Physics.IgnoreLayerCollision(nutLayer, mineLayer, true);
        Physics.IgnoreLayerCollision(mineLayer, player, true);
        Physics.IgnoreLayerCollision(mineLayer, ghost, true);
        // Monster holds the boss parts made by Part, and CollisionEnvironment holds the boss
        // obstacle prefab and the track's Obstacle items. So thrown obstacles pass through the
        // parts, and a racer on PlayerGhost passes through the obstacles.
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"), LayerMask.NameToLayer("CollisionEnvironment"), true);
        Physics.IgnoreLayerCollision(ghost, LayerMask.NameToLayer("CollisionEnvironment"), true);

        // Assets
        GameObject nut = NutPrefab();
        GameObject mine = MinePrefab();
        GameObject obstacle = BossObstaclePrefab();
        GameObject explosion = Prefab(New("Explosion"));
        explosion.AddComponent<ParticleSystem>();
        GameObject tree = Prefab(New("Tree"));
        GameObject bush = Prefab(New("Bush"));
        // A whole racer is built and marked as the prefab; the scene's own racer is a second,
        // identical build further down.
        GameObject racerPrefab = Prefab(Racer(nut, mine));

        GameObject gm = New("GameManager");
        gm.AddComponent<GameManager>().CharacterPrefab = racerPrefab;
        New("InputManager").AddComponent<InputManager>();
        New("EventSystem").AddComponent<EventSystem>();
        New("Achievements").AddComponent<Achievements>();
        SoundManager();
        MainCamera(racerPrefab);
        Racer(nut, mine);
        Boss(racerPrefab, obstacle, explosion);
        Track(tree, bush);
    }

    #region Racer
    /// <summary>The racer "Player"; called twice: the scene's racer and the racer prefab.</summary>
    static GameObject Racer(GameObject nut, GameObject mine)
    {
        // Both builds start at RacerPosition with no parent and are set to the Player layer, which
        // Setup keeps from colliding with nuts and mines.
        GameObject racer = New("Player", null, RacerPosition);
        racer.tag = "Player";
        racer.layer = LayerMask.NameToLayer("Player");

        PlayerBehaviour behaviour = racer.AddComponent<PlayerBehaviour>();
        PlayerMovement movement = racer.AddComponent<PlayerMovement>();
        racer.AddComponent<PlayerAnimationManager>();
        PlayerSoundManager sound = racer.AddComponent<PlayerSoundManager>();
        Rigidbody body = racer.AddComponent<Rigidbody>();
        // Mass 200 and frozen rotation keep collisions from tipping the racer. The capsule has
        // height 2 and is centred at y 1, so it spans y 0..2 and its bottom sits at the racer's
        // origin.
        body.mass = 200f;
        body.drag = 1f;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        CapsuleCollider capsule = racer.AddComponent<CapsuleCollider>();
        capsule.height = 2f;
        capsule.radius = 0.5f;
        capsule.center = new Vector3(0f, 1f, 0f);

        GameObject deer = New("Deer", racer.transform);
        deer.AddComponent<Animator>().runtimeAnimatorController = DeerController();
        Art(deer);
        GameObject squirrel = New("Squirrel", racer.transform, new Vector3(0f, 1.6f, -0.3f));
        squirrel.AddComponent<Animator>().runtimeAnimatorController = SquirrelController();
        // The art goes on the inner of two nested Squirrel_A objects:
        // Squirrel/Squirrel_A/Squirrel_A.
        Art(New("Squirrel_A", New("Squirrel_A", squirrel.transform).transform));
        // FiringPoint at y 2.5 is above the capsule's top at 2, and the speed trail is built
        // inactive.
        GameObject firingPoint = New("FiringPoint", racer.transform, new Vector3(0f, 2.5f, 0f));
        GameObject trail = New("SpeedBoostTrail", racer.transform, new Vector3(0f, 1f, -1f));
        trail.SetActive(false);

        // Every boss part takes two nuts: 16 win a round.
        behaviour.StartingNuts = 20;
        behaviour.BasicNut = nut;
        behaviour.BasicTreeSapMine = mine;
        behaviour.FiringPoint = firingPoint.transform;
        movement.SpeedBoostTrail = trail;
        movement.GhostShader = Shader.Find("Ghost");

        // The running source loops and holds its clip, so Sound, given no clips, uses that clip.
        // The sliding source loops with no clip of its own, so its clip is passed to Sound
        // instead.
        AudioSource running = Source(racer, Clip("racer_run_loop", 1f), true);
        sound.RunningSettings = Sound(SoundTypes.FX, running);
        sound.ThrowingSettings = Sound(SoundTypes.FX, Source(racer), Clip("racer_throw", 0.5f));
        sound.SlidingStartSettings = Sound(SoundTypes.FX, Source(racer), Clip("racer_slide_start", 0.5f));
        sound.SlidingAlongSettings = Sound(SoundTypes.FX, Source(racer, null, true), Clip("racer_slide", 1f));
        sound.HitObjectSettings = Sound(SoundTypes.FX, Source(racer), Clip("racer_hit", 0.5f));
        sound.DieSettings = Sound(SoundTypes.FX, Source(racer), Clip("racer_die", 1.5f));
        return racer;
    }

    /// <summary>
    /// Nine bool parameters plus the float RunningSpeed. Menu goes to Deer_Start_Animation when
    /// IntroSequence is set, then on to Run with no condition. Deer names use underscores
    /// (Moving_Left), unlike the squirrel's (MovingLeft).
    /// </summary>
    static AnimatorController DeerController()
    {
        AnimatorController c = Controller(AnimatorControllerParameterType.Bool,
            "Moving_Left", "Moving_Right", "Run", "Jump", "Crouch", "Crash", "Reconstruction", "Menu", "IntroSequence");
        c.AddParameter("RunningSpeed", AnimatorControllerParameterType.Float);
        c.AddState("Menu", 1f);
        c.AddState("Deer_Start_Animation", 3f);
        c.AddState("Run", 1f);
        c.AddTransition("Menu", "Deer_Start_Animation", "IntroSequence");
        c.AddTransition("Deer_Start_Animation", "Run");
        return c;
    }

    /// <summary>
    /// Built the same way as the deer's controller, but with its own spellings plus ThrowingNuts
    /// and DroppingMines, and no float parameter.
    /// </summary>
    static AnimatorController SquirrelController()
    {
        AnimatorController c = Controller(AnimatorControllerParameterType.Bool,
            "MovingLeft", "MovingRight", "Jump", "Crouch", "Crash", "ThrowingNuts", "DroppingMines", "Menu", "IntroSequence");
        c.AddState("Menu", 1f);
        c.AddState("Start_Squirrel", 3f);
        c.AddState("Run", 1f);
        c.AddTransition("Menu", "Start_Squirrel", "IntroSequence");
        c.AddTransition("Start_Squirrel", "Run");
        return c;
    }

    /// <summary>
    /// A solid 0.3 box of mass 1 on the Nut layer, which Setup keeps from hitting racers, ghosts,
    /// other nuts and mines. Each hit deals 5, so a boss part with 10 health takes two.
    /// </summary>
    static GameObject NutPrefab()
    {
        GameObject nut = New("Nut");
        nut.tag = "PlayerProjectile";
        nut.layer = LayerMask.NameToLayer("Nut");
        nut.AddComponent<Rigidbody>().mass = 1f;
        Box(nut, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        ProjectileBehaviour projectile = nut.AddComponent<ProjectileBehaviour>();
        projectile.Damage = 5f;
        projectile.HitSounds = new[] { Clip("nut_hit", 0.5f) };
        return Prefab(nut);
    }

    /// <summary>A tree-sap mine: the root lands and lies still; its "PlayerMine" child is what the boss runs over.</summary>
    static GameObject MinePrefab()
    {
        // The root is a solid 0.8 by 0.4 by 0.8 box with its bottom at its origin, on the Mine
        // layer. The TreeSap child shares that layer, so Setup's racer and ghost rules cover it
        // too. Its 2 by 1 by 2 trigger is wider than the root.
        GameObject mine = New("TreeSapMine");
        mine.tag = "Obstruction";
        mine.layer = LayerMask.NameToLayer("Mine");
        mine.AddComponent<Rigidbody>().mass = 5f;
        Box(mine, new Vector3(0f, 0.2f, 0f), new Vector3(0.8f, 0.4f, 0.8f));
        mine.AddComponent<ProjectileBehaviour>();
        GameObject sap = New("TreeSap", mine.transform);
        sap.tag = "PlayerMine";
        sap.layer = mine.layer;
        Box(sap, new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 2f), true);
        return Prefab(mine);
    }
    #endregion

    #region Boss
    static void Boss(GameObject racerPrefab, GameObject obstacle, GameObject explosion)
    {
        // The body is a trigger box 12 wide spanning y 0..4 and z -7..7 about the boss's origin,
        // so it reports overlaps instead of blocking. Only the parts made by Part are set to the
        // Monster layer.
        GameObject boss = New("Boss", null, BossPosition);
        boss.AddComponent<BossBehaviour>();
        BossMovement movement = boss.AddComponent<BossMovement>();
        boss.AddComponent<BossAnimationManager>();
        BossSoundManager sound = boss.AddComponent<BossSoundManager>();
        boss.AddComponent<Animator>().runtimeAnimatorController = BossController();
        Box(boss, new Vector3(0f, 2f, 0f), new Vector3(12f, 4f, 14f), true);

        movement.CharacterPrefab = racerPrefab;
        movement.StartingPosition = BossStartingPosition;
        // The wheel centres sit 4 up, 5 ahead of and 5 behind the boss's origin.
        movement.FrontWheelCenter = New("FrontWheelCenter", boss.transform, new Vector3(0f, 4f, 5f)).transform;
        movement.BackWheelCenter = New("BackWheelCenter", boss.transform, new Vector3(0f, 4f, -5f)).transform;

        AudioSource engine = Source(boss, Clip("boss_engine_loop", 2f), true);
        sound.EngineSettings = Sound(SoundTypes.FX, engine);
        sound.EnrageSettings = Sound(SoundTypes.FX, Source(boss), Clip("boss_enrage", 1.5f));
        // Settings built with a null source carry only their clips.
        sound.BossHitSettings = Sound(SoundTypes.FX, null, Clip("boss_hit", 0.5f));
        sound.MineSplatSettings = Sound(SoundTypes.FX, null, Clip("mine_splat", 0.5f));
        sound.CrushEnvironmentSettings = Sound(SoundTypes.FX, null, Clip("boss_crush", 0.5f));
        sound.BossDeathSettings = Sound(SoundTypes.FX, null, Clip("boss_death", 2f));
        sound.SawbladeSettings = Sound(SoundTypes.FX, Source(boss),
            Clip("saw_start", 1f), Clip("saw_loop", 1f), Clip("saw_end", 1f));

        // Launchers on top of the body; each throws the obstacle prefab from a point above it, pitched up 30°.
        foreach (var (handle, x) in new[] { ("Launcher_L", -4f), ("Launcher_M", 0f), ("Launcher_R", 4f) })
        {
            // Launchers stand at x -4, 0 and 4, 6 up, each a solid 3 by 2 by 3 part with its
            // LaunchPoint 2.5 above it.
            BossPart part = Part(boss.transform, handle, new Vector3(x, 6f, 0f), new Vector3(3f, 2f, 3f), explosion);
            BossProjectileLauncher launcher = part.gameObject.AddComponent<BossProjectileLauncher>();
            launcher.LaunchPoint = New("LaunchPoint", part.transform, new Vector3(0f, 2.5f, 0f), Quaternion.Euler(-30f, 0f, 0f));
            launcher.Obstacles = new[] { obstacle };
            part.gameObject.AddComponent<SingleSoundManager>().Settings = Sound(SoundTypes.FX, null, Clip("launcher_shot", 0.5f));
        }
        // Launcher_M's barrel: a second collider that passes its damage on.
        Transform middle = boss.transform.Find("Launcher_M");
        // Find succeeds because the loop above made Launcher_M a direct child of the boss. The
        // barrel copies the launcher's Monster layer and BossPart tag, and BossPartHelper points
        // back at the launcher's BossPart.
        GameObject barrel = New("Launcher_M_Barrel", middle, new Vector3(0f, 0.5f, 2f));
        barrel.layer = middle.gameObject.layer;
        barrel.tag = "BossPart";
        Box(barrel, Vector3.zero, new Vector3(1f, 1f, 1f));
        barrel.AddComponent<BossPartHelper>().BaseObject = middle.GetComponent<BossPart>();

        // Arms at the sides: a solid box up high for aiming, a saw-blade trigger at the racer's height.
        foreach (var (handle, x) in new[] { ("Arm_L", -7f), ("Arm_R", 7f) })
        {
            BossPart part = Part(boss.transform, handle, new Vector3(x, 5f, 2f), new Vector3(2f, 2f, 3f), explosion);
            // The arm is at y 5, and the offset -3.5 puts this box's centre at y 1.5; its height
            // of 3 then spans y 0..3, covering the racer's capsule at 0..2. Along z the arm sits
            // at 2 and the box is offset 1 more, so its length of 6 spans z 0..6 from the boss's
            // origin.
            Box(part.gameObject, new Vector3(0f, -3.5f, 1f), new Vector3(3f, 3f, 6f), true);
            part.gameObject.AddComponent<BossSawblade>();
            part.gameObject.AddComponent<SingleSoundManager>().Settings = Sound(SoundTypes.FX, null, Clip("saw_hit", 0.5f));
        }
    }

    /// <summary>
    /// Every part is a solid box on the Monster layer, tagged BossPart, with 10 health and the
    /// shared explosion prefab. Its AnimationHandle equals its object name, which the boss
    /// controller's parameter names also use.
    /// </summary>
    static BossPart Part(Transform boss, string handle, Vector3 position, Vector3 size, GameObject explosion)
    {
        GameObject go = New(handle, boss, position);
        go.layer = LayerMask.NameToLayer("Monster");
        go.tag = "BossPart";
        Box(go, Vector3.zero, size);
        BossPart part = go.AddComponent<BossPart>();
        part.AnimationHandle = handle;
        part.PartHealth = 10f;
        part.ExplosionPrefab = explosion;
        return part;
    }

    /// <summary>
    /// Makes 23 bool parameters and one float, SawSpeed. There are three bools per launcher and per
    /// arm, such as Hit_Launcher_L and Sweep_Arm_R, plus eight shared ones.
    /// </summary>
    static AnimatorController BossController()
    {
        List<string> bools = new List<string>();
        foreach (string launcher in new[] { "Launcher_L", "Launcher_M", "Launcher_R" })
        {
            bools.AddRange(new[] { "Hit_" + launcher, "Shoot_" + launcher, "Destroy_" + launcher });
        }
        foreach (string arm in new[] { "Arm_L", "Arm_R" })
        {
            bools.AddRange(new[] { "Hit_" + arm, "Destroy_" + arm, "Sweep_" + arm });
        }
        bools.AddRange(new[] { "Reconstruct_Launchers", "Reconstruct_Arms", "Slowed", "Enrage", "SawsActive", "FlameThrower", "Menu", "IntroSequence" });
        AnimatorController c = Controller(AnimatorControllerParameterType.Bool, bools.ToArray());
        c.AddParameter("SawSpeed", AnimatorControllerParameterType.Float);
        c.AddState("Menu", 1f);
        c.AddState("Intro", 3f);
        c.AddState("Drive", 1f);
        c.AddTransition("Menu", "Intro", "IntroSequence");
        c.AddTransition("Intro", "Drive");
        return c;
    }

    static GameObject BossObstaclePrefab()
    {
        // A solid 2 by 3 by 2 box of mass 500 with its bottom at its origin, on
        // CollisionEnvironment and tagged Obstruction like the track's Obstacle items.
        GameObject obstacle = New("BossObstacle");
        obstacle.tag = "Obstruction";
        obstacle.layer = LayerMask.NameToLayer("CollisionEnvironment");
        obstacle.AddComponent<Rigidbody>().mass = 500f;
        Box(obstacle, new Vector3(0f, 1.5f, 0f), new Vector3(2f, 3f, 2f));
        return Prefab(obstacle);
    }
    #endregion

    #region Sound, camera and UI
    static void SoundManager()
    {
        // Only the menu music gets its own source, with start, middle and end clips. The win, lose
        // and achievement settings carry clips and no source.
        GameObject go = New("OverallSoundManager");
        OverallSoundManager manager = go.AddComponent<OverallSoundManager>();
        manager.MenuSettings = Sound(SoundTypes.Music, Source(go),
            Clip("menu_start", 2f), Clip("menu_mid", 4f), Clip("menu_end", 2f));
        manager.WinSettings = Sound(SoundTypes.FX, null, Clip("win", 3f));
        manager.LoseSettings = Sound(SoundTypes.FX, null, Clip("lose", 3f));
        manager.AchievementsSettings = Sound(SoundTypes.FX, null, Clip("achievement", 1f));
    }

    static void MainCamera(GameObject racerPrefab)
    {
        // The look direction is (0, 1.05, 40) minus (0, 15, 70), which is (0, -13.95, -30), so the
        // camera faces back along -z and tilts down toward the racer.
        GameObject cam = New("Main Camera", null, CameraPosition,
            Quaternion.LookRotation(RacerPosition + Vector3.up - CameraPosition));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        AnimatorController c = Controller(AnimatorControllerParameterType.Bool, "IntroSequence");
        c.AddState("Menu", 1f);
        c.AddState("Intro", 3f);
        c.AddTransition("Menu", "Intro", "IntroSequence");
        // The camera's controller has only IntroSequence, which takes Menu to Intro. The rail
        // camera is switched off and the free camera is disabled at start.
        cam.AddComponent<Animator>().runtimeAnimatorController = c;
        CameraFollowPlayer follow = cam.AddComponent<CameraFollowPlayer>();
        follow.CharacterPrefab = racerPrefab;
        follow.UseCameraOnRail = false;
        cam.AddComponent<CameraFree>().IsEnabled = false;
        cam.AddComponent<CameraAnimationManager>();
        BuildCanvas(cam.transform);
    }

    /// <summary>The canvas under the camera with every object PlayerUI names; buttons are direct children of their menu.</summary>
    static void BuildCanvas(Transform cam)
    {
        // Object names here are what click and show in Commands match, so renaming one changes the
        // commands that reach it.
        GameObject canvas = UI("Canvas", cam);
        canvas.AddComponent<Canvas>();
        PlayerUI ui = canvas.AddComponent<PlayerUI>();
        Transform root = canvas.transform;

        ui.MainMenu = UI("MainMenu", root);
        AddButton(ui.MainMenu, "Button - Start 1", ui.ButtonStartOnePlayer);
        AddButton(ui.MainMenu, "Button - Start 2", ui.ButtonStartTwoPlayer);
        SubmenuButtons(ui.MainMenu, ui);
        AddButton(ui.MainMenu, "Button - Quit", ui.ButtonQuitGame);

        // Only MainMenu starts active; the other menus, the HUD and the overlays start inactive,
        // so at first click and show see only the main menu's buttons. Button - Back repeats
        // across menus, and the copies are told apart only by which menu is active.
        ui.PauzeMenu = UI("PauzeMenu", root, false);
        AddButton(ui.PauzeMenu, "Button - Continue", ui.ButtonContinue);
        AddButton(ui.PauzeMenu, "Button - New Game", ui.ButtonNewGame);
        SubmenuButtons(ui.PauzeMenu, ui);

        ui.MenuHighScores = UI("MenuHighScores", root, false);
        ui.HighScores = AddText(ui.MenuHighScores.transform, "HighScores", "");
        foreach (string achievement in new[] { "You beat the boss", "Blitzkrieg", "You're boring", "Do you even play?" })
        {
            // Each achievement image starts with the locked sprite and holds its name and the
            // sprite to show once it is earned.
            GameObject image = UI("Achievement - " + achievement, ui.MenuHighScores.transform);
            image.AddComponent<Image>().sprite = new Sprite("Achievement locked");
            AchievementImageDisplay display = image.AddComponent<AchievementImageDisplay>();
            display.Name = achievement;
            display.Achievement = new Sprite(achievement);
        }
        AddButton(ui.MenuHighScores, "Button - Back", ui.ButtonExitInstruction);

        ui.MenuInstructions = UI("MenuInstructions", root, false);
        AddText(ui.MenuInstructions.transform, "InstructionsText",
            "Outrun the boss. Steer, jump and crouch; throw nuts at its launchers and arms; drop tree sap in its way.");
        AddButton(ui.MenuInstructions, "Button - Back", ui.ButtonExitInstruction);

        ui.MenuSettings = UI("MenuSettings", root, false);
        GameObject toggle = UI("Toggle - Camera On Rail", ui.MenuSettings.transform);
        // Clicking this toggle flips isOn, which calls ChangeCameraOnRail through onValueChanged.
        toggle.AddComponent<Toggle>().onValueChanged.AddListener(ui.ChangeCameraOnRail);
        AddButton(ui.MenuSettings, "Button - Back", ui.ButtonExitInstruction);

        ui.MenuCredits = UI("MenuCredits", root, false);
        AddText(ui.MenuCredits.transform, "CreditsText", "Made with Unity; run here on a plain stand-in.");
        AddButton(ui.MenuCredits, "Button - Back", ui.ButtonExitInstruction);

        // HUD: PlayerUI turns it and the player panels on and off.
        ui.HUD = UI("HUD", root, false);
        Transform hud = ui.HUD.transform;
        GameObject healthBar = UI("HealthBar", hud);
        healthBar.AddComponent<Image>().color = Color.red;
        ui.HealthBar = (RectTransform)healthBar.transform;
        ui.HealthBar.sizeDelta = new Vector2(400f, 20f);
        ui.DistanceCounter = AddText(hud, "DistanceCounter", "0").GetComponent<Text>();
        // Each HUD array holds two entries, one per racer, matching the 0 and 1 input prefixes;
        // only the first racer's panel starts active.
        ui.PlayerHUDArr = new GameObject[2];
        ui.ProjectileCounterArr = new Text[2];
        ui.MineCounterArr = new Text[2];
        ui.AimSymbols = new RectTransform[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject panel = UI("PlayerHUD " + (i + 1), hud, i == 0);
            ui.PlayerHUDArr[i] = panel;
            ui.ProjectileCounterArr[i] = AddText(panel.transform, "Nuts " + (i + 1), "10").GetComponent<Text>();
            ui.MineCounterArr[i] = AddText(panel.transform, "TreeSap " + (i + 1), "01").GetComponent<Text>();
            GameObject crosshair = UI("Crosshair " + (i + 1), panel.transform);
            crosshair.AddComponent<Image>();
            ui.AimSymbols[i] = (RectTransform)crosshair.transform;
        }

        ui.BigText = AddText(root, "BigText", "");
        ui.BigText.SetActive(false);
        ui.CautionText = AddText(root, "CautionText", "");
        ui.CautionText.SetActive(false);
        ui.HUD_Instruction = AddText(root, "HUD_Instruction", "");
        ui.HUD_Instruction.SetActive(false);
        ui.BorderOverlay = UI("BorderOverlay", root, false);
        // The border overlay starts fully transparent, with alpha 0.
        ui.BorderOverlay.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0f);

        // The achievement popup: PlayerUI writes the Text child and shows the panel.
        GameObject popup = UI("AchievementPopup", root, false);
        popup.AddComponent<Image>();
        popup.AddComponent<AchievementDisplay>();
        ui.Achievement = AddText(popup.transform, "AchievementText", "");
    }

    /// <summary>
    /// Shared by the main and pause menus, so each menu gets its own copy of these four buttons.
    /// </summary>
    static void SubmenuButtons(GameObject menu, PlayerUI ui)
    {
        AddButton(menu, "Button - High Scores", ui.ButtonShowHighScores);
        AddButton(menu, "Button - Instructions", ui.ButtonShowInstructions);
        AddButton(menu, "Button - Settings", ui.ButtonShowSettings);
        AddButton(menu, "Button - Credits", ui.ButtonShowCredits);
    }

    /// <summary>
    /// Each button is a direct child of its menu and has an Image and a Button whose click calls
    /// the given PlayerUI method.
    /// </summary>
    static void AddButton(GameObject menu, string name, UnityAction onClick)
    {
        GameObject go = UI(name, menu.transform);
        go.AddComponent<Image>();
        go.AddComponent<Button>().onClick.AddListener(onClick);
    }

    static GameObject AddText(Transform parent, string name, string text)
    {
        GameObject go = UI(name, parent);
        go.AddComponent<Text>().text = text;
        return go;
    }

    /// <summary>
    /// Adds a RectTransform and zeroes the object in local space under its parent before applying
    /// the active flag.
    /// </summary>
    static GameObject UI(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.SetActive(active);
        return go;
    }
    #endregion

    #region Track
    /// <summary>
    /// RandomGeneratorSmall at the origin facing +z; the start piece (ground z -70..100, "EndPoint" at
    /// z 100, beyond where the rail camera starts, 80 ahead of the boss) and the inactive section
    /// templates under "LevelSections". Pickups and hazards lie on the centre line 50 or more along
    /// each section, so none comes before z 150.
    /// </summary>
    static void Track(GameObject tree, GameObject bush)
    {
        // The start piece is a 170-long ground centred at z 15, so it covers z -70..100. It and
        // every section template are built inactive.
        RandomGeneratorSmall generator = New("RandomGenerator").AddComponent<RandomGeneratorSmall>();

        GameObject start = New("Start");
        Ground(start.transform, new Vector3(0f, 0f, 15f), 0f, 170f);
        New("EndPoint", start.transform, new Vector3(0f, 0f, 100f));
        start.SetActive(false);
        generator.StartPiece = start;

        GameObject sections = New("LevelSections");
        generator.LevelSectionsObject = sections;
        Transform t = sections.transform;
        // Arguments are name, difficulty, (length, turn) pairs, the foliage and the items at
        // distances along the section. The straights are 70 or 80 long; each curve runs 20, 25 and
        // 25 and turns 20 in all, to the right for 10 and to the left for -10.
        Section(t, "LV_Straight_Nuts", 0, new[] { 35f, 0f, 35f, 0f }, tree, bush, ("PickupNuts", 50f));
        Section(t, "TDM_Curve_Right_Sap", 1, new[] { 20f, 0f, 25f, 10f, 25f, 10f }, tree, bush, ("PickUpTreeSap", 55f));
        Section(t, "ET_Straight_Obstacle", 2, new[] { 35f, 0f, 35f, 0f }, tree, bush, ("Obstacle", 55f));
        Section(t, "LB_Curve_Left_Trap", 3, new[] { 20f, 0f, 25f, -10f, 25f, -10f }, tree, bush, ("BearTrap", 55f));
        Section(t, "LV_Straight_Pit", 4, new[] { 40f, 0f, 40f, 0f }, tree, bush, ("Pitt", 60f));
        Section(t, "TDM_Curve_Right_Mixed", 7, new[] { 20f, 0f, 25f, 10f, 25f, 10f }, tree, bush, ("PickupNuts", 50f), ("Obstacle", 65f));
        Section(t, "ET_Straight_Hard", 10, new[] { 40f, 0f, 40f, 0f }, tree, bush, ("Obstacle", 50f), ("Pitt", 70f));
    }

    /// <summary>
    /// An inactive section template. segments holds (length, turn in degrees) pairs: each segment
    /// runs along the heading halfway through its turn, so the nodes lie on a circular arc; all flat.
    /// </summary>
    static void Section(Transform parent, string name, int difficulty, float[] segments, GameObject tree, GameObject bush,
        params (string kind, float at)[] items)
    {
        // For the right curve 20, 0, 25, 10, 25, 10, the first chord runs from the origin to (0,
        // 0, 20) at heading 0. The second uses heading 5 and ends near (2.18, 0, 44.90). The third
        // uses heading 15 and ends near (8.65, 0, 69.05), where the heading is 20. Positive turns
        // head toward +x.
        GameObject section = New(name, parent);
        GameObject waypoints = New("WaypointSystem", section.transform);
        VisualWaypoints visual = waypoints.AddComponent<VisualWaypoints>();
        visual.TrackWidth = TrackWidth;

        List<Transform> nodes = new List<Transform>();
        List<(Vector3 from, Vector3 to)> chords = new List<(Vector3, Vector3)>();
        Vector3 position = Vector3.zero;
        float heading = 0f;
        nodes.Add(New("Node 0", waypoints.transform).transform);
        for (int i = 0; i < segments.Length; i += 2)
        {
            float length = segments[i], turn = segments[i + 1];
            float chordHeading = heading + turn / 2f;
            Vector3 next = position + Quaternion.Euler(0f, chordHeading, 0f) * Vector3.forward * length;
            // Each ground box is 4 longer than its chord and reaches 2 past each node, so boxes
            // meeting at a bend overlap.
            Ground(section.transform, (position + next) / 2f, chordHeading, length + 4f);
            chords.Add((position, next));
            position = next;
            heading += turn;
            // The last node is named EndPoint(Clone); the others are Node 1, Node 2 and so on
            // after Node 0 at the section origin.
            bool last = i + 2 >= segments.Length;
            nodes.Add(New(last ? "EndPoint(Clone)" : "Node " + (i / 2 + 1), waypoints.transform, position,
                Quaternion.Euler(0f, heading, 0f)).transform);
        }

        // The entry and exit that RandomGeneratorBig and RandomGeneratorLvl lay pieces by.
        New("StartPoint", section.transform);
        New("EndPoint", section.transform, position, Quaternion.Euler(0f, heading, 0f));

        // PartScript gets the difficulty, the waypoint component and the nodes in order from Node
        // 0.
        PartScript part = section.AddComponent<PartScript>();
        part.Difficulty = difficulty;
        part.WayPoints = visual;
        part.Nodes = nodes.ToArray();

        RandomFoliage foliage = section.AddComponent<RandomFoliage>();
        foliage.Tree = new[] { tree };
        foliage.Bushes = new[] { bush };
        foliage.Size = new Vector2(40f, 40f);
        foliage.StartPos = new Vector2(0f, 35f);

        foreach (var (kind, at) in items)
        {
            Vector3 itemPosition;
            float itemHeading;
            // An Obstacle at 65 on the right curve passes the 20 and 25 chords and lands 20 along
            // the third, 0.8 of the way, near (7.36, 0, 64.22) at heading 15.
            PointAlong(chords, at, out itemPosition, out itemHeading);
            Item(section.transform, kind, itemPosition, itemHeading);
        }
        // The section is deactivated only after its items are added, so the whole template,
        // children included, stays inactive.
        section.SetActive(false);
    }

    /// <summary>
    /// Walks the chords and subtracts each length until the distance fits. Past the total, it
    /// clamps to the end of the last chord. On the straight 35, 35, a distance of 50 lands 15 into
    /// the second chord, at (0, 0, 50). Atan2 of the x and z change gives heading 0 for +z and 90
    /// for +x, matching Quaternion.Euler's yaw.
    /// </summary>
    static void PointAlong(List<(Vector3 from, Vector3 to)> chords, float distance, out Vector3 position, out float heading)
    {
        for (int i = 0; ; i++)
        {
            var (from, to) = chords[i];
            float length = Vector3.Distance(from, to);
            if (distance <= length || i == chords.Count - 1)
            {
                position = Vector3.Lerp(from, to, Mathf.Min(distance / length, 1f));
                heading = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
                return;
            }
            distance -= length;
        }
    }

    /// <summary>
    /// Pickups and hazards lie across the track, 6 wide: a racer that has drifted off the centre line
    /// on a curve still meets them, and one steering 4 or more from the centre passes them.
    /// </summary>
    static void Item(Transform section, string kind, Vector3 position, float heading)
    {
        GameObject go = New(kind, section, position, Quaternion.Euler(0f, heading, 0f));
        switch (kind)
        {
            case "PickupNuts":
                Box(go, new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 2f), true);
                go.AddComponent<PickupNuts>();
                go.AddComponent<SingleSoundManager>().Settings = Sound(SoundTypes.FX, null, Clip("pickup_nuts", 0.5f));
                break;
            case "PickUpTreeSap":
                Box(go, new Vector3(0f, 1f, 0f), new Vector3(6f, 2f, 2f), true);
                go.AddComponent<PickUpTreeSap>();
                go.AddComponent<PickUpVisual>();
                break;
            case "BearTrap":
                Box(go, new Vector3(0f, 0.5f, 0f), new Vector3(6f, 1f, 2f), true);
                go.AddComponent<BearTrap>();
                go.AddComponent<SingleSoundManager>().Settings = Sound(SoundTypes.FX, null, Clip("bear_trap", 0.5f));
                break;
            case "Pitt":
                Box(go, new Vector3(0f, -0.3f, 0f), new Vector3(6f, 1f, 3f), true);
                go.AddComponent<Pitt>();
                break;
            case "Obstacle":
                go.tag = "Obstruction";
                go.layer = LayerMask.NameToLayer("CollisionEnvironment");
                Box(go, new Vector3(0f, 1.5f, 0f), new Vector3(6f, 3f, 1.5f));
                break;
        }
    }

    /// <summary>A flat ground box, top at y 0, centred on the point along the heading.</summary>
    static void Ground(Transform parent, Vector3 centre, float heading, float length)
    {
        // The box is 1 thick and centred 0.5 below the object, so its top is at the object's y,
        // which the track keeps at 0.
        GameObject ground = New("Ground", parent, centre, Quaternion.Euler(0f, heading, 0f));
        ground.tag = "Ground";
        ground.layer = LayerMask.NameToLayer("Ground");
        Box(ground, new Vector3(0f, -0.5f, 0f), new Vector3(GroundWidth, 1f, length));
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Without a parent, the local position and rotation are world values. The rotation defaults to
    /// identity when none is given.
    /// </summary>
    static GameObject New(string name, Transform parent = null, Vector3 localPosition = default, Quaternion? localRotation = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        go.transform.localPosition = localPosition;
        go.transform.localRotation = localRotation ?? Quaternion.identity;
        return go;
    }

    /// <summary>
    /// Hands the object to Host.MarkPrefab and returns it, so calls can wrap New directly.
    /// </summary>
    static GameObject Prefab(GameObject go)
    {
        Host.MarkPrefab(go);
        return go;
    }

    /// <summary>
    /// Each call adds a new BoxCollider, so calling it twice on one object gives two colliders, as
    /// each boss arm has.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static void Art(GameObject go)
    {
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
    }

    static AudioClip Clip(string name, float seconds)
    {
        return new AudioClip(name, seconds);
    }

    static AudioSource Source(GameObject go, AudioClip clip = null, bool loop = false)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        return source;
    }

    /// <summary>Sound settings; with a source and no clips given, the source's clip is the one sound.</summary>
    static AudioSettings Sound(SoundTypes type, AudioSource source, params AudioClip[] clips)
    {
        // The engine source holds boss_engine_loop and no clips are passed, so sounds becomes that
        // one clip. With a null source and no clips, sounds stays empty.
        if (clips.Length == 0 && source != null && source.clip != null)
        {
            clips = new[] { source.clip };
        }
        return new AudioSettings { source = source, type = type, sounds = clips };
    }

    /// <summary>
    /// Adds every listed name, in order, as a parameter of the one given type.
    /// </summary>
    static AnimatorController Controller(AnimatorControllerParameterType type, params string[] parameters)
    {
        AnimatorController c = new AnimatorController();
        foreach (string p in parameters)
        {
            c.AddParameter(p, type);
        }
        return c;
    }
    #endregion
}
