/*
 * Plays the boss's sounds in response to boss and game events, and scales engine pitch by the boss
 * speed ratio each frame. The sawblade follows a three-clip sequence in _SawbladeStage: entering
 * Sweep plays clip 0 once, Update then loops clip 1 and starts the arms, and closing a sweep plays
 * the next clip once.
 */
using UnityEngine;

public class BossSoundManager : MonoBehaviour
{
	public AudioSettings EngineSettings;
	float _enginePitch;
	public AudioSettings EnrageSettings;
	public AudioSettings BossHitSettings;
	public AudioSettings MineSplatSettings;
	public AudioSettings CrushEnvironmentSettings;
	public AudioSettings BossDeathSettings;
	public AudioSettings SawbladeSettings;

	GameManager GM;
	BossMovement BM;
	BossBehaviour BB;

	/// <summary>
	/// Starts at 2, outside the stage 0 that Update watches, so nothing advances before the first
	/// sweep; sounds needs at least three clips.
	/// </summary>
	int _SawbladeStage = 2;


	void Awake()
	{
		GM = GameManager.Instance;
		BM = GetComponent<BossMovement>();
		BB = GetComponent<BossBehaviour>();
		// Base pitch read once, so the speed ratio always scales from this value rather than
		// compounding.
		_enginePitch = EngineSettings.source.pitch;
	}

	void OnEnable()
	{
		EventManager<BossStage>.AddEvent("BossStage", ChangeBossStage);
		EventManager<BossSpeedStates>.AddEvent("BossSpeed", ChangeBossSpeed);
		EventManager<BossActionStates>.AddEvent("BossAction", ChangeBossAction);
		EventManager<Vector3>.AddEvent("MineSplat", MineSplat);
		EventManager<Vector3>.AddEvent("BossHitPosition", BossHit);
		EventManager<Vector3>.AddEvent("CrushEnvironment", CrushEnvironment);
		EventManager<GameStates>.AddEvent("GameState", ChangeGameState);
		EventManager.AddEvent("ChangeSoundVolume", ChangeSoundVolume);
	}
	
	void OnDisable()
	{
		EventManager<BossStage>.RemoveEvent("BossStage", ChangeBossStage);
		EventManager<BossSpeedStates>.RemoveEvent("BossSpeed", ChangeBossSpeed);
		EventManager<BossActionStates>.RemoveEvent("BossAction", ChangeBossAction);
		EventManager<Vector3>.RemoveEvent("MineSplat", MineSplat);
		EventManager<Vector3>.RemoveEvent("BossHitPosition", BossHit);
		EventManager<Vector3>.RemoveEvent("CrushEnvironment", CrushEnvironment);
		EventManager<GameStates>.RemoveEvent("GameState", ChangeGameState);
		EventManager.RemoveEvent("ChangeSoundVolume", ChangeSoundVolume);
	}



	void Update()
	{
		// With base pitch 1 and the boss at 1.8 times player speed, the engine plays at pitch 1.8.
		EngineSettings.source.pitch = BM.GetSpeedRatio() * _enginePitch;

		if (_SawbladeStage == 0)
		{
			if (!SawbladeSettings.source.isPlaying && GM.GameState != GameStates.PauzeMenu)
			{
				// After the start clip ends, switches to the looping clip, and only then starts
				// the sweep movement of arms still active. A paused clip has not ended.
				SawbladeSettings.source.clip = SawbladeSettings.sounds[++_SawbladeStage];
				SawbladeSettings.source.loop = true;
				SawbladeSettings.source.Play();

				if (BB.SweepArmLActive)
				{
					EventManager<string>.Invoke("StartSweepMovement", "Arm_L");
				}
				if (BB.SweepArmRActive)
				{
					EventManager<string>.Invoke("StartSweepMovement", "Arm_R");
				}
			}
		}
	}



	void ChangeBossStage(BossStage stage)
	{
		switch (stage)
		{
		case BossStage.Deader:
			SawbladeSettings.source.Stop();
			Common.PlayClipAt(BossDeathSettings, transform.position);
			break;
		default:
			return;
		}
	}
	
	
	
	void ChangeBossSpeed(BossSpeedStates state)
	{
		switch (state)
		{
		case BossSpeedStates.Enrage:
			// The enrage clip plays at the world origin, not at the boss.
			Common.PlayClipAt(EnrageSettings, new Vector3());
			break;
		default:
			return;
		}
	}
	
	
	
	void ChangeBossAction(BossActionStates state)
	{
		// This first switch reads BB.ActionState, not the event's value, and plays the next clip
		// in sequence once, index 2 after the loop.
		switch (BB.ActionState)
		{
		case BossActionStates.Shoot:
			break;
		case BossActionStates.Sweep:
			SawbladeSettings.source.clip = SawbladeSettings.sounds[++_SawbladeStage];
			SawbladeSettings.source.loop = false;
			SawbladeSettings.source.Play();
			break;
		case BossActionStates.Flames:
			break;
		}
		
		switch (state)
		{
		case BossActionStates.Shoot:
			break;
		case BossActionStates.Sweep:
			// Restarts the sequence at the start clip; SetupAudioSource is applied before the clip
			// is assigned.
			_SawbladeStage = 0;
			Common.SetupAudioSource(SawbladeSettings);
			SawbladeSettings.source.clip = SawbladeSettings.sounds[_SawbladeStage];
			SawbladeSettings.source.loop = false;
			SawbladeSettings.source.Play();
			break;
		case BossActionStates.Flames:
			break;
		}
	}



	void MineSplat(Vector3 position)
	{
		Common.PlayClipAt(MineSplatSettings, position);
	}

	void BossHit(Vector3 position)
	{
		Common.PlayClipAt(BossHitSettings, position);
	}

	void CrushEnvironment(Vector3 position)
	{
		Common.PlayClipAt(CrushEnvironmentSettings, position);
	}



	void ChangeGameState(GameStates state)
	{
		if (GM.GameState == GameStates.PauzeMenu)
		{
			EngineSettings.source.UnPause();
			EnrageSettings.source.UnPause();
			SawbladeSettings.source.UnPause();
		}
		if (state == GameStates.PauzeMenu)
		{
			EngineSettings.source.Pause();
			if (EnrageSettings.source.isPlaying)
				EnrageSettings.source.Pause();
			if (SawbladeSettings.source.isPlaying)
				SawbladeSettings.source.Pause();
		}
	}



	void ChangeSoundVolume()
	{
		// Only the engine source is set up again on a volume change.
		Common.SetupAudioSource(EngineSettings);
	}
}
