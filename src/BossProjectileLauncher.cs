/*
 * Fires obstacle projectiles from one boss launcher while shooting is on and its BossPart is
 * enabled. StartShooting picks a randomized rate and first delay, FixedUpdate fires about once per
 * period, and ShootObstacle aims ahead of a random player, adding boss and player motion.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BossProjectileLauncher : MonoBehaviour
{
	// Settings
	public float LaunchingRate = 5f;
	public GameObject LaunchPoint;
	Transform _launchPoint;
	public float DistanceInFrontOfPlayer = 10f;
	public GameObject[] Obstacles;
	
	float _launchTimer;
	float _pitchAngle;
	bool _isShooting;
	public BossPart PartScript;
	SingleSoundManager _hitSound;
	GameManager GM;



	void Awake()
	{
		GM = GameManager.Instance;
		PartScript = GetComponent<BossPart>();
		_hitSound = GetComponent<SingleSoundManager>();
		_launchPoint = LaunchPoint.transform;
		// Spreads launchers apart: a rate of 5 becomes anything from 3 to 7.
		LaunchingRate += UnityEngine.Random.Range(-2f, 2f);
	}

	
	void Start()
	{
		// Unsigned angle in degrees between world forward and the launch point's forward, fixed at
		// Start and passed to the launch-velocity calculation.
		_pitchAngle = Vector3.Angle(Vector3.forward, _launchPoint.forward);
	}

	void OnEnable()
	{
		EventManager<float>.AddEvent("BossStartShooting", StartShooting);
		EventManager.AddEvent("BossStopShooting", StopShooting);
	}

	void OnDisable()
	{
		EventManager<float>.RemoveEvent("BossStartShooting", StartShooting);
		EventManager.RemoveEvent("BossStopShooting", StopShooting);
	}



	void FixedUpdate()
	{
		if (!GM.IsPlaying() || !_isShooting)
		{
			return;
		}
		if (!PartScript.IsEnabled)
		{
			return;
		}

		_launchTimer += Time.deltaTime;
		// Fires when the timer falls in the last step of a period: rate 4 with 0.02 s steps fires
		// at a remainder of 3.98 or more.
		if (_launchTimer % LaunchingRate >= LaunchingRate - Time.deltaTime)
		{
			ShootObstacle();
		}
	}



	void StartShooting(float launchingRate)
	{
		_isShooting = true;
		// The timer is not reset; a rate of 6 becomes 3 to 9, with the first shot after 0 to 3
		// seconds.
		LaunchingRate = launchingRate + UnityEngine.Random.Range(-launchingRate / 2, launchingRate / 2);
		StartCoroutine(WaitAndShoot(UnityEngine.Random.Range(0f, launchingRate / 2)));
	}

	void StopShooting()
	{
		_isShooting = false;
	}



	IEnumerator WaitAndShoot(float time)
	{
		yield return new WaitForSeconds(time);
		// The first shot keeps to FixedUpdate's rules: none once shooting stopped or the part is destroyed.
		if (_isShooting && PartScript.IsEnabled)
		{
			ShootObstacle();
		}
	}

	void ShootObstacle()
	{
		// instantiates the thrown obstacle at predicted player position: 
		PlayerInfo player = GM.GetRandomPlayer();
		Vector3 playerPos = player.transform.position;
		Vector3 predictedTargetPos = playerPos + player.transform.forward * DistanceInFrontOfPlayer;
		
		Vector3 startPos = _launchPoint.position;
		Vector3 targetPos = predictedTargetPos - startPos;

		Vector3 launchVelocity = Common.CalculateLaunchingVelocity(targetPos, _pitchAngle);
		launchVelocity += GM.Boss.movement.GetVelocity();

		Vector3 playerSpeed = GM.Boss.transform.InverseTransformDirection(player.movement.GetForwardVelocity());

		// Dropping the part along the boss's sideways axis adds only the player's forward and
		// vertical motion relative to the boss.
		playerSpeed.x = 0;
		playerSpeed = GM.Boss.transform.TransformDirection(playerSpeed);

		launchVelocity += playerSpeed;

		// Only the first entry of Obstacles is ever spawned.
		GameObject projectile = Instantiate<GameObject>(Obstacles[0]);
		Transform projectileTransform = projectile.transform;
		projectileTransform.position = _launchPoint.position;
		projectileTransform.rotation = _launchPoint.rotation;

		projectile.GetComponent<Rigidbody>().velocity = launchVelocity;

		if (_hitSound)
		{
			_hitSound.PlaySound();
		}

		EventManager<string>.Invoke("ShootLauncher", PartScript.AnimationHandle);

		Destroy(projectile, 20f);
	}
}
