/*
 * Holds one racer's ammunition, aim cursor and state, reads that racer's input each frame, and
 * launches nut projectiles and tree-sap mines. Init sets the number and subscribes the fire and
 * mine handlers to events named with it; ProcessInput only raises those events, so the animation
 * manager listening on the same names reacts too. Firing casts a ray from the camera through the
 * aim cursor and gives a nut a ballistic velocity toward the hit point or toward a plane near the
 * boss. On a hit, damage is scheduled after the estimated flight time. The PlayerState setter
 * broadcasts before storing, and Kill turns a death into GameOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerBehaviour : MonoBehaviour {

    [Header("General")]
    public int PlayerNumber;

    [Header("Shooting")]
    public GameObject BasicNut;
    public GameObject BasicTreeSapMine;
    public Transform FiringPoint;
    public float LaunchingAngle = 30.0f;
    [Range(0, 100)]
    public int StartingNuts = 10;
    [Range(0, 50)]
    public int StartingTreeSap = 1;
    /// <summary>
    /// Cursor in canvas units, that is pixels divided by the canvas scaleFactor; only x and y are
    /// moved.
    /// </summary>
    public Vector3 AimingPoint = Vector2.zero;
    [Range(1.0f, 20.0f)]
    public float AimingSensitvity = 3.0f;

    [HideInInspector]
    public float BehaviourTimer;

    public int AmountOfNuts
    {
        get
        {
            return _amountOfNuts;
        }
        set
        {
            // Negative values clamp to 0, so decrementing at 0 or assigning -3 leaves the count at
            // 0.
            if (value < 0)
            {
                _amountOfNuts = 0;
            }
            else
            {
                _amountOfNuts = value;
            }
        }
    }
    public int AmountOfTreeSap
    {
        get
        {
            return _amountOfTreeSap;
        }
        set
        {
            if (value < 0)
            {
                _amountOfTreeSap = 0;
            }
            else
            {
                _amountOfTreeSap = value;
            }
        }
    }
    private int _amountOfNuts;
    private int _amountOfTreeSap;
    private GameManager GM;
    private PlayerStates playerState;

    void Awake ()
    {
        GM = GameManager.Instance;
        ResetStats();
    }

    void Start()
    {
        // Registers this object under its PlayerNumber, which Init has set by now.
        GM.SetPlayer(gameObject, PlayerNumber);
        // Centres the cursor: a 1920x1080 pixel canvas at scaleFactor 2 gives (480, 270), the
        // middle of the 960x540 unit space ProcessInput clamps to.
        AimingPoint = GM.Cam.canvas.pixelRect.size / (2.0f * GM.Cam.canvas.scaleFactor);
    }

    public void Init(int playerNumber)
    {
        PlayerNumber = playerNumber;
        EventManager.AddEvent("PlayerFire" + PlayerNumber, PlayerFire);
        EventManager.AddEvent("TreeSapMineLaunch" + PlayerNumber, TreeSapMineLaunch);
    }

    void OnDisable()
    {
        EventManager.RemoveEvent("PlayerFire" + PlayerNumber, PlayerFire);
        EventManager.RemoveEvent("TreeSapMineLaunch" + PlayerNumber, TreeSapMineLaunch);
    }
    public PlayerStates PlayerState
    {
        get
        {
            return playerState;
        }

        set
        {
            BehaviourTimer = 0.0f;
            // Raising the event before storing the value lets listeners read the old state from
            // PlayerState, which the animation manager uses to clear the previous parameters.
            EventManager<PlayerStates>.Invoke("PlayerState" + PlayerNumber, value);
            playerState = value;
        }
    }

    void Update()
    {
        UpdateTimer();
        ProcessInput();
    }

    void UpdateTimer()
    {
        BehaviourTimer += Time.deltaTime;
    }

    void ProcessInput()
    {
        if (!GM.IsPlaying())
        {
            return;
        }
        
        float aimHorizontal = Input.GetAxis(PlayerNumber + "AimHorizontal");
        float aimVertical = Input.GetAxis(PlayerNumber + "AimVertical");
        Vector2 screenSize = GM.Cam.canvas.pixelRect.size / GM.Cam.canvas.scaleFactor;

        // The cursor moves only while it lies inside the bound it is heading toward, so it can
        // pass an edge by one step: at x = width - 1 with input 1 and sensitivity 3 it reaches
        // width + 2, then stops moving right.
        if (AimingPoint.x <= screenSize.x && aimHorizontal >= 0.0f || AimingPoint.x >= 0.0f && aimHorizontal <= 0.0f)
        {
            AimingPoint.x += aimHorizontal * AimingSensitvity;
        }
        if (AimingPoint.y <= screenSize.y && aimVertical >= 0.0f || AimingPoint.y >= 0.0f && aimVertical <= 0.0f)
        {
            AimingPoint.y += aimVertical * AimingSensitvity;
        }

        // Both buttons are ignored until GM.StateTimer passes 0.2 s.
        bool canFire = GM.StateTimer > 0.2f;

        if (Input.GetButtonDown(PlayerNumber+"Fire") && canFire && AmountOfNuts > 0)
        {
            // Raising the event rather than calling PlayerFire lets every subscriber to this
            // racer's name react to the same press.
            EventManager.Invoke("PlayerFire" + PlayerNumber);
        }
        if (Input.GetButtonDown(PlayerNumber + "Mine") && canFire && AmountOfTreeSap > 0)
        {
            EventManager.Invoke("TreeSapMineLaunch" + PlayerNumber);
        }
    }

    void PlayerFire()
    {
        // The count is checked again because the event can also be raised from outside
        // ProcessInput.
        if (AmountOfNuts <= 0)
        {
            return;
        }

        AmountOfNuts--;

        // Converts the canvas-unit cursor back to screen pixels, which ScreenPointToRay expects.
        Vector2 aimingPoint = new Vector2(AimingPoint.x * GM.Cam.canvas.scaleFactor, AimingPoint.y * GM.Cam.canvas.scaleFactor);
        int mask = (1 << LayerMask.NameToLayer("Monster")) | (1 << LayerMask.NameToLayer("Ground"));
        Vector3 target = Vector3.zero;

        Ray ray = Camera.main.ScreenPointToRay(aimingPoint);
        RaycastHit info;

        // Collides with the boss
        bool bossHit = false;
        
        // A hit on either the Monster or the Ground layer sets bossHit, so Ground hits also go
        // through the damage lookup later.
        if (Physics.Raycast(ray, out info, Mathf.Infinity, mask))
        {
            target = info.point;
            bossHit = true;
        }
        // Make a plane at the position of the boss, where the ray will collide and return a point
        else
        {
            // The plane's normal is the boss's forward axis, and it passes 20 units along the
            // boss's local -z from its position.
            Plane aimingPlane = new Plane(GM.Boss.transform.forward, GM.Boss.transform.position + GM.Boss.transform.TransformDirection(new Vector3(0,0,-20)));
            float distance;

            aimingPlane.Raycast(ray, out distance);
            target = ray.GetPoint(distance);
        }

        Vector3 distanceToBoss = target - FiringPoint.position;

        // Do Actual Math
        Vector3 launchVelocity = Common.CalculateLaunchingVelocity(distanceToBoss, LaunchingAngle);
        // Adding the boss's velocity makes the nut share the boss's motion on top of the aimed
        // arc.
        launchVelocity += GM.Boss.movement.GetVelocity();

        GameObject nut = Instantiate(BasicNut);
        nut.transform.position = FiringPoint.position;
        nut.GetComponent<Rigidbody>().velocity = launchVelocity;
        EventManager<int>.Invoke("SetBullet", AmountOfNuts);

        EventManager.Invoke("ResetTime");

        // Damage the boss based on time to hit the target;
        // Target in this case is a part of the boss (the feet)
        if (bossHit)
        {
            // Flight time is taken from the vertical motion alone, t = (vy + sqrt(vy² - 2g·dy)) /
            // g. For example vy = 10, dy = 0 and g = 9.81 give about 2.04 s.
            float time = (launchVelocity.y + Mathf.Sqrt(Mathf.Pow(launchVelocity.y, 2) - 2 * -Physics.gravity.y * distanceToBoss.y)) / -Physics.gravity.y;
            // Damage is applied at the hit point after the computed delay, independent of where
            // the nut object actually lands, using the Damage value of the spawned projectile.
            StartCoroutine(WaitAndHitBoss(info.collider.gameObject, target, time, nut.GetComponent<ProjectileBehaviour>().Damage));
        }
    }

    IEnumerator WaitAndHitBoss(GameObject obj, Vector3 position, float time, float damage)
    {
        yield return new WaitForSeconds(time);
        // The null check covers an object destroyed during the wait; objects with no IDamage, such
        // as ground, take no damage.
        if (obj != null)
        {
            IDamage part = obj.GetComponent<IDamage>();
            if (part != null)
            {
                part.DamagePosition(damage, position);
            }
        }
    }

    void TreeSapMineLaunch()
    {
        if (AmountOfTreeSap <= 0)
        {
            return;
        }
        AmountOfTreeSap--;
        GameObject mine = Instantiate(BasicTreeSapMine);
        // The mine appears at the racer's position with no launch velocity.
        mine.transform.position = transform.position;
    }

    void ResetStats()
    {
        AmountOfNuts = StartingNuts;
        AmountOfTreeSap = StartingTreeSap;
    }

    public void Kill(KillingMethods method)
    {
        // Kill is ignored once dead; a saw blade is dodged by crouching or by either kind of jump.
        if (PlayerState == PlayerStates.Dead)
        {
            return;
        }

        Debug.Log("Killed while " + PlayerState);

        if (method == KillingMethods.SawBlade)
        {
            if (PlayerState == PlayerStates.Crouching || PlayerState == PlayerStates.Jumping || PlayerState == PlayerStates.Superjump)
            {
                return;
            }
        }

        PlayerState = PlayerStates.Dead;

        // A death after GameWin or during GameOver does not change the game state again.
        if (GM.GameState != GameStates.GameOver && GM.GameState != GameStates.GameWin)
        {
            GM.GameState = GameStates.GameOver;
        }
    }
}
