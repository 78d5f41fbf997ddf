/*
 * Sets the camera animator's IntroSequence flag on entering Intro; on leaving Intro it clears the
 * flag and disables the animator.
 */
using UnityEngine;

public class CameraAnimationManager : MonoBehaviour
{
	GameManager GM;
	Animator _camAnim;
	
	
	
	void Awake()
	{
		GM = GameManager.Instance;
	}

	void Start()
	{
		// Fetched in Start, after Awake has run.
		_camAnim = GM.Cam.animator;
	}



	void OnEnable()
	{
		EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
	}
	
	void OnDisable()
	{
		EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
	}



	void ChangeGameState(GameStates state)
	{
		if (GM.GameState == GameStates.Intro)
		{
			_camAnim.SetBool("IntroSequence", false);
			_camAnim.enabled = false;
		}

		if (state == GameStates.Intro)
		{
			if (_camAnim)
			{
				_camAnim.SetBool("IntroSequence", true);
			}
		}
	}
}
