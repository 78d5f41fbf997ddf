/*
 * Moves the game camera each physics step toward a destination and turns it toward its target. In
 * rail mode the destination runs along a spline at a speed derived from the boss's speed and the
 * camera's distances; otherwise it is a fixed offset in target space. Game-state events pick the
 * target: player 0, a helper between two players, or after a loss the survivor or boss.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraFollowPlayer : MonoBehaviour, IPathFollow
{
	// Settings
	[Header("Settings")]
	public bool IsEnabled = true;
	public float MinimumBossDistance = 80f;

	// Movement
	[Header("Movement")]
	public Vector3 CameraLeading = new Vector3(0f, 15f, 30f);
	public Vector3 CameraLookAt = new Vector3(0f, -1f, 0f);
	/// <summary>
	/// Scales the off-rail offset from 1 to 2 as two players spread apart.
	/// </summary>
	float _distanceMultiplier = 1f;
	Vector3 _currentVelocity = Vector3.zero;
	float _smoothDamper = 10f;
	Vector3 _runningDirection = new Vector3(0f, 0f, 1f);

	// Path following
	public bool UseCameraOnRail;

	// References
	public GameObject CharacterPrefab;
	float _cameraAngle;
	GameObject _helperObj;
	/// <summary>
	/// Set only when a helper is created here, so EndGame destroys that helper and never a player.
	/// </summary>
	bool _hasHelper;
	Transform _targetTransform;
	Transform _transf;
	SplineTween _splinePath;
	float _traversedTime = 0f;
	GameManager GM;



	void Awake()
	{
		GM = GameManager.Instance;
		_transf = transform;
		_splinePath = new SplineTween();
	}



	void OnEnable()
	{
		EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
	}
	void OnDisable()
	{
		EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
	}



	void FixedUpdate()
	{
		if (!IsEnabled)
		{
			return;
		}
		if (!GM.IsInGame() || GM.GameState == GameStates.Intro)
		{
			return;
		}

		ProcessMovement();
	}



	void ProcessMovement()
	{
		SetHelperTransform();
		Vector3 destination = Vector3.zero;


		if (UseCameraOnRail)
		{
			float targetSpeed = GM.Boss.movement.GetVelocity().magnitude;
			float distanceToBoss = Vector3.Distance(GM.Boss.transform.position, _transf.position);
			float distanceToTarget = Vector3.Distance(_targetTransform.position, _transf.position);

			// A negative margin means the camera is farther than MinimumBossDistance from the
			// boss; while playing it then takes GetFirstPlayer's world z velocity, cut by 1.5 when
			// the target is over 5 past the leading distance.
			float bossDistanceMargin = MinimumBossDistance - distanceToBoss;
			if (bossDistanceMargin < 0f)
			{
				if (GM.IsPlaying())
				{
					targetSpeed = GM.GetFirstPlayer().movement.GetForwardVelocity().z;
					if (distanceToTarget > CameraLeading.magnitude + 5f)
					{
						targetSpeed /= 1.5f;
					}
				}
			}
			// With leading (0, 15, 30), magnitude about 33.5: boss speed 20, camera 60 from the
			// boss and 25 from the target gives 20 × 1.5 × 1.5 = 45.
			if (distanceToBoss < MinimumBossDistance)
			{
				targetSpeed *= 1.5f;
			}
			if (distanceToTarget < CameraLeading.magnitude - 5f)
			{
				targetSpeed *= 1.5f;
			}

			if (_splinePath.IsBeforeFirstSpline)
			{
				_currentVelocity = _runningDirection * targetSpeed;
				destination = _transf.position + _currentVelocity * Time.deltaTime;
				
				if (_transf.InverseTransformPoint(_splinePath.GetPoint(0f)).z < 0f)
				{
					_splinePath.NextSpline();
				}
			}
			else if (_splinePath.GetListSize() == 1)
			{
				_runningDirection = _splinePath.GetDirection(0f);
				_currentVelocity = _runningDirection * targetSpeed;
				destination = _transf.position + _currentVelocity * Time.deltaTime;
				Debug.Log("NO MORE NODES AVAILABLE TO CAMERA. oops Caps...");
			}
			else
			{
				_runningDirection = _splinePath.GetDirection(0f);
				_currentVelocity = _runningDirection * targetSpeed;
				destination = _splinePath.Traverse(ref _traversedTime, targetSpeed);
			}
		}
		else
		{
			// Multiplier 1.5 with the default offset gives (0, 22.5, 45) in target space; the next
			// line replaces the y with the unscaled leading height.
			destination = _targetTransform.TransformPoint(CameraLeading * _distanceMultiplier);
		}

		
		// Creates hardcoded height
		destination.y = _targetTransform.position.y + CameraLeading.y;

		// Raycast down
		RaycastHit hit;
		LayerMask groundMask = LayerMask.GetMask("Ground");
		float cutoffHeight = 100f;
		bool hasGround = Physics.Raycast(destination + Vector3.up * cutoffHeight, Vector3.down, out hit, Mathf.Infinity, groundMask);
		
		// hit.distance − 100 is the destination's clearance above ground. Below leading.y − 5 it
		// is raised to exactly leading.y: with y 15 and distance 105, clearance 5 is raised by 10.
		// With no ground below, the height is left as it is.
		if (hasGround && hit.distance - cutoffHeight < CameraLeading.y - 5f)
		{
			destination.y += CameraLeading.y - hit.distance + cutoffHeight;
		}

		// SmoothDamp
		_transf.position = Vector3.SmoothDamp(_transf.position, destination, ref _currentVelocity, Time.deltaTime * _smoothDamper);

		Vector3 targetForward;
		if (UseCameraOnRail)
		{
			targetForward = (_targetTransform.position - _transf.position).normalized;
		}
		else
		{
			// Off rail, the camera looks back along the target's flattened forward, pitched by the
			// _cameraAngle fixed in StartGame.
			targetForward = Quaternion.AngleAxis(-_cameraAngle, _targetTransform.right) * 
				-new Vector3(
					_targetTransform.forward.x,
					0f,
					_targetTransform.forward.z);
		}
		_transf.forward = Vector3.Slerp(_transf.forward, targetForward, Time.deltaTime * 5f);
	}

	void SetHelperTransform()
	{
		if (_helperObj != null && _targetTransform != null)
		{
			if (GM.GameState == GameStates.TwoPlayer || GM.GameState == GameStates.GameWin)
			{
				// The helper sits at the players' midpoint facing their averaged heading; 20 units
				// apart gives 1.5, and 40 or more gives 2.
				_targetTransform.position = (GM.GetPlayer(0).transform.position + GM.GetPlayer(1).transform.position) / 2f;
				_targetTransform.forward = (GM.GetPlayer(0).transform.forward + GM.GetPlayer(1).transform.forward).normalized;

				float dist = Vector3.Distance(GM.GetPlayer(0).transform.position, GM.GetPlayer(1).transform.position);
				_distanceMultiplier = 1 + Mathf.InverseLerp(0, 40, dist);
			}
			else if (GM.GameState == GameStates.GameOver && GM.LastGameState == GameStates.TwoPlayer)
			{
				// A lost two-player round retargets the camera to the survivor; the helper object
				// is kept until EndGame.
				if (GM.GetPlayer(0).behaviour.PlayerState == PlayerStates.Dead)
				{
					_targetTransform = GM.GetPlayer(1).transform;
				}
				else
				{
					_targetTransform = GM.GetPlayer(0).transform;
				}
			}
		}
		else if (GM.GameState == GameStates.GameOver && GM.LastGameState == GameStates.OnePlayer)
		{
			// Reached only without a helper or target, in a lost one-player round: the camera then
			// follows the boss.
			_targetTransform = GM.Boss.transform;
		}
	}



	void ChangeGameState(GameStates state)
	{
		// When GameOver or GameWin is left for anything but the pause menu, the helper is destroyed
		// and the target cleared; a paused finished round keeps its target.
		if (GM.GameState == GameStates.GameOver && state != GameStates.PauzeMenu)
		{
			EndGame();
		}
		else if (GM.GameState == GameStates.GameWin && state != GameStates.PauzeMenu)
		{
			EndGame();
		}

		// EndGame runs before this switch, so a restart straight from a finished round gets a
		// fresh helper after the old one is destroyed.
		switch (state)
		{
		case GameStates.OnePlayer:
			_targetTransform = GM.GetPlayer(0).transform;
			StartGame();
			break;
		case GameStates.TwoPlayer:
			_helperObj = new GameObject("CameraHelper");
			_hasHelper = true;
			_targetTransform = _helperObj.transform;
			SetHelperTransform();

			StartGame();
			break;
		default:
			break;
		}
	}


	void StartGame()
	{
		if (UseCameraOnRail)
		{
			_transf.position = GM.Boss.transform.position + new Vector3(0f, CameraLeading.y, MinimumBossDistance);
		}
		else
		{
			_transf.position = _targetTransform.position + CameraLeading;
			// Asin of the x of the cross between the look direction (to target plus CameraLookAt)
			// and the target's flattened backward gives the pitch in degrees that ProcessMovement
			// applies.
			_cameraAngle = Mathf.Asin(Vector3.Cross(
				(_targetTransform.position + CameraLookAt - _transf.position).normalized,
				new Vector3(
					-_targetTransform.forward.x,
					0f,
					-_targetTransform.forward.z).normalized).x)
				* Mathf.Rad2Deg;
		}
	}


	void EndGame()
	{
		if (_hasHelper)
		{
			Destroy(_helperObj);
			_hasHelper = false;
		}
		_helperObj = null;
		_targetTransform = null;
	}



	public void SetPathArray(List<Spline> splines)
	{
		_splinePath.AddSplines(splines);
	}
	
	public Vector3 GetVelocity()
	{
		return _currentVelocity;
	}
}
