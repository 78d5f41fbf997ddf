/*
 * Moves the boss along a spline path each physics step at a speed tied to the player's running
 * speed, then sets its height and pitch from ground raycasts under two wheel points. Awake creates
 * the SplineTween that SetPathArray fills, and Start reads speed and direction from
 * CharacterPrefab's PlayerMovement. GetVelocity and GetSpeedRatio expose the last target speed to
 * the launchers, the camera and the engine sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossMovement : MonoBehaviour, IPathFollow
{
	// References & structures
	public GameObject CharacterPrefab;
	public Transform FrontWheelCenter;
	public Transform BackWheelCenter;
	GameManager GM;
	Transform _transf;
	BossBehaviour BB;

	// General: Movement
	[Header("General")]
	public bool IsMoving = true;
	public Vector3 StartingPosition = Vector3.zero;

	// Movement (according to player)
	[Header("Movement (according to player)")]
	public float StillSpeedMultiplier;
	public float SlowSpeedMultiplier = 0.6f;
	public float RegularSpeedMultiplier = 1f;
	public float EnrageSpeedMultiplier = 1.8f;
	float _regularPlayerSpeed;
	/// <summary>
	/// Speed chosen by the last ProcessMovement; a speed state that matches none of the four cases
	/// leaves it unchanged.
	/// </summary>
	float _targetSpeed;
	Vector3 _runningDirection = Vector3.zero;
	Vector3 _currentVelocity = Vector3.zero;
	float _frontVerticalVelocity = 0f;
	float _backVerticalVelocity = 0f;

	// Path following
	public SplineTween _splinePath;
	float _traversedTime = 0f;

	
	
	void Awake()
	{
		GM = GameManager.Instance;
		BB = GetComponent<BossBehaviour>();
		_transf = transform;
		
		_splinePath = new SplineTween();
	}



	void Start()
	{
		_regularPlayerSpeed = CharacterPrefab.GetComponent<PlayerMovement>().RunningSpeed;
		_runningDirection = CharacterPrefab.GetComponent<PlayerMovement>().RunningDirection;
	}
	
	
	
	void FixedUpdate()
	{
		if (IsMoving)
		{
			ProcessMovement();
		}
	}



	void ProcessMovement()
	{
		// Nothing moves outside a game, nor once the free camera is on after the round is lost or
		// won.
		if (!GM.IsInGame() || (GM.Cam.free.IsEnabled && (GM.GameState == GameStates.GameOver || GM.GameState == GameStates.GameWin)))
		{
			return;
		}
		
		// Find target speed
		switch (BB.SpeedState)
		{
		case BossSpeedStates.Still:
			_targetSpeed = StillSpeedMultiplier * _regularPlayerSpeed;
			break;
		case BossSpeedStates.Slow:
			_targetSpeed = SlowSpeedMultiplier * _regularPlayerSpeed;
			break;
		case BossSpeedStates.Regular:
			_targetSpeed = RegularSpeedMultiplier * _regularPlayerSpeed;
			break;
		// With a player speed of 20, Enrage gives 1.8 × 20 = 36 and Slow gives 0.6 × 20 = 12.
		case BossSpeedStates.Enrage:
			_targetSpeed = EnrageSpeedMultiplier * _regularPlayerSpeed;
			break;
		}



		// path movement
		if (_splinePath.IsBeforeFirstSpline)
		{
			// Before the path starts, the boss runs straight; Translate works in local space here,
			// so the direction is taken along the boss's own axes.
			_currentVelocity = _runningDirection * _targetSpeed;
			_transf.Translate(_currentVelocity * Time.deltaTime);
			
			// A negative local z means the path's point at 0 now lies behind the boss; only then
			// is NextSpline called.
			if (_transf.InverseTransformPoint(_splinePath.GetPoint(0f)).z < 0f)
			{
				_splinePath.NextSpline();
			}
			return;
		}
		else if (_splinePath.GetListSize() <= 0)
		{
			// With an empty spline list the boss keeps running in the path direction at 0, in
			// world space, without traversing or ground snapping.
			_runningDirection = _splinePath.GetDirection(0f);
			_currentVelocity = _runningDirection * _targetSpeed;
			_transf.Translate(_currentVelocity * Time.deltaTime, Space.World);
			
			return;
		}
		
		Vector3 lerpedPos = _splinePath.Traverse(ref _traversedTime, _targetSpeed);


		float wheelDistance = 14;
		float cutoffHeight = 200f;

		RaycastHit hit1, hit2, hit3, hit4;
		LayerMask groundMask = LayerMask.GetMask("Ground");
		
		// Each ray starts 200 units above a wheel centre, offset 7 units either side on world x,
		// so it still finds ground when the wheel has sunk below it. A ray that hits nothing
		// takes the point of the other ray at that wheel; where both miss, Vector3.zero is used.
		bool hasHit1 = Physics.Raycast(FrontWheelCenter.position - new Vector3(wheelDistance / 2, -cutoffHeight, 0f), Vector3.down, out hit1, Mathf.Infinity, groundMask);
		bool hasHit2 = Physics.Raycast(FrontWheelCenter.position + new Vector3(wheelDistance / 2, cutoffHeight, 0f), Vector3.down, out hit2, Mathf.Infinity, groundMask);
		bool hasHit3 = Physics.Raycast(BackWheelCenter.position - new Vector3(wheelDistance / 2, -cutoffHeight, 0f), Vector3.down, out hit3, Mathf.Infinity, groundMask);
		bool hasHit4 = Physics.Raycast(BackWheelCenter.position + new Vector3(wheelDistance / 2, cutoffHeight, 0f), Vector3.down, out hit4, Mathf.Infinity, groundMask);
		if (!hasHit1) hit1 = hit2;
		if (!hasHit2) hit2 = hit1;
		if (!hasHit3) hit3 = hit4;
		if (!hasHit4) hit4 = hit3;
		Vector3 groundPosition1 = (hit1.point + hit2.point) / 2;

		// More than 1 unit above the ground, the boss falls with accumulated gravity instead of
		// snapping down; otherwise it stands on the ground and the fall speed resets.
		if (_transf.position.y - groundPosition1.y > 1)
		{
			_frontVerticalVelocity += Physics.gravity.y * Time.deltaTime;
			lerpedPos.y = _transf.position.y + _frontVerticalVelocity * Time.deltaTime;
		}
		else
		{
			lerpedPos.y = groundPosition1.y;
			_frontVerticalVelocity = 0;
		}
		// Copy of the back wheel's world position taken before the boss is moved; only this copy's
		// y is adjusted, and BackWheelCenter itself is never set here.
		Vector3 localBackWheelCenter = BackWheelCenter.position;

		_transf.position = lerpedPos;

		// The back wheel point rests 4 units above its ground: with ground at y 10 it is placed at
		// 14, and it falls only when its bottom is more than 1 unit up.
		float backWheelOffset = 4f;
		Vector3 groundPosition2 = (hit3.point + hit4.point) / 2;

		if ((localBackWheelCenter.y - backWheelOffset) - groundPosition2.y > 1)
		{
			_backVerticalVelocity += Physics.gravity.y * Time.deltaTime;
			localBackWheelCenter.y += _backVerticalVelocity * Time.deltaTime;

		}
		else
		{
			_backVerticalVelocity = 0;
			localBackWheelCenter.y = groundPosition2.y + backWheelOffset;

		}



		//Rotation

		Vector3 lerpedDirection = _splinePath.GetDirection(_traversedTime);

		Vector3 currentBossForward = new Vector3(
			_transf.forward.x,
			0f,
			_transf.forward.z).normalized;

		// Turns dt × 4 of the way toward the path direction each step, 0.08 at a 0.02 s step, so
		// corners are rounded off.
		Vector3 newForward = Vector3.Slerp(currentBossForward, lerpedDirection, Time.deltaTime * 4f);

		_runningDirection = _splinePath.GetDirection(0f);
		Vector3 transitionSegment = FrontWheelCenter.position - localBackWheelCenter;

		// The cross of the unit wheel segment and the running direction, read on the boss's local
		// x axis, gives the sine of their angle; asin turns it into degrees, and a segment
		// parallel to the running direction gives 0.
		float zAngle = Mathf.Asin(_transf.InverseTransformDirection(Vector3.Cross(transitionSegment.normalized, _runningDirection)).x) * -Mathf.Rad2Deg;

		Vector3 withHeight = Vector3.Cross(Vector3.up, _runningDirection);

		// Tilts the turned heading about the horizontal axis beside the running direction, so the
		// nose follows the slope between back and front wheels.
		_transf.forward = Quaternion.AngleAxis(zAngle, withHeight) * newForward;
	}

	
	
	public void SetPathArray(List<Spline> splines)
	{
		_splinePath.AddSplines(splines);
	}


	
	public Vector3 GetVelocity()
	{
		return _runningDirection * _targetSpeed;
	}


	
	public void SkipIntro()
	{
		_transf.position = StartingPosition;
	}

	public float GetSpeedRatio()
	{
		// With the default multipliers Enrage gives 1.8; the engine sound scales its pitch by this
		// ratio.
		return _targetSpeed / _regularPlayerSpeed;
	}
}
