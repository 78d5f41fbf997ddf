/*
 * Tracks one boss part's health and reports it to BossBehaviour every frame while enabled. Damage
 * is refused while the boss is enraged, and in some stages for parts whose AnimationHandle lacks a
 * required prefix. A part reaching zero is disabled and announced, and the construct stages
 * restore its health.
 */
using UnityEngine;
using System;

public class BossPart : MonoBehaviour, IDamage
{
	// References
	GameManager GM;
	public GameObject BaseObject;
	public GameObject ExplosionPrefab;
	Transform _transf;
	
	// Health
	[Range(0f, 300f)]
	public float PartHealth = 20f;
	float _originalPartHealth;

	public string AnimationHandle = "CHANGE";

	public bool IsEnabled = true;



	void Awake()
	{
		GM = GameManager.Instance;

		if (BaseObject == null)
		{
			BaseObject = gameObject;
		}
		_transf = transform;
		_originalPartHealth = PartHealth;
	}



	void Start()
	{
		GM.Boss.behaviour.AddPart(this);
	}



	void OnEnable()
	{
		EventManager<BossStage>.AddEvent("BossStage", ChangeBossStage);
	}

	void OnDisable()
	{
		EventManager<BossStage>.RemoveEvent("BossStage", ChangeBossStage);
	}
	
	
	
	void Update()
	{
		if (GM.Boss != null && IsEnabled)
		{
			GM.Boss.behaviour.AddPartHealth(PartHealth);
		}
	}



	// Damages the boss at a specific position
	public void DamagePosition(float damage, Vector3 position)
	{
		if (!IsEnabled)
		{
			return;
		}
		if (GM.Boss.behaviour.SpeedState == BossSpeedStates.Enrage)
		{
			return;
		}
		// In Shooter only handles containing "Launcher_" take damage; Sweeper also accepts "Arm_";
		// other stages accept any part.
		if (GM.Boss.behaviour.CurrentStage == BossStage.Shooter && (!AnimationHandle.Contains("Launcher_")))
		{
			return;
		}
		if (GM.Boss.behaviour.CurrentStage == BossStage.Sweeper && (!AnimationHandle.Contains("Launcher_")) && (!AnimationHandle.Contains("Arm_")))
		{
			return;
		}

		// The same checks run again in Damage; doing them here too keeps a refused hit from
		// raising BossHitPosition, whose sound plays at the point.
		Damage(damage);
		EventManager<Vector3>.Invoke("BossHitPosition", position);
	}



	// Damages the boss
	public void Damage(float damage)
	{
		if (!IsEnabled)
		{
			return;
		}
		
		if (GM.Boss.behaviour.SpeedState == BossSpeedStates.Enrage)
		{
			return;
		}
		if (GM.Boss.behaviour.CurrentStage == BossStage.Shooter && (!AnimationHandle.Contains("Launcher_")))
		{
			return;
		}
		if (GM.Boss.behaviour.CurrentStage == BossStage.Sweeper && (!AnimationHandle.Contains("Launcher_")) && (!AnimationHandle.Contains("Arm_")))
		{
			return;
		}
		
		
		// Health may drop below zero: 20 health and 25 damage leave -5, which still counts as
		// destroyed.
		PartHealth -= damage;

		GameObject instantiatedExplosion = Instantiate<GameObject>(ExplosionPrefab);
		Transform explosionTransform = instantiatedExplosion.transform;
		explosionTransform.SetParent(_transf.parent);
		explosionTransform.localPosition = _transf.localPosition;
		Destroy(instantiatedExplosion, 10f);
		
		if (PartHealth <= 0)
		{
			// Disabling first makes later hits return early, so this branch and BossPartDestroyed
			// run once.
			IsEnabled = false;
			// An arm part clears the sweep flag matching "_L" or "_R" in its handle; a handle
			// containing both clears both.
			if (AnimationHandle.Contains("Arm_"))
			{
				if (AnimationHandle.Contains("_L"))
				{
					GM.Boss.behaviour.SweepArmLActive = false;
				}
				if (AnimationHandle.Contains("_R"))
				{
					GM.Boss.behaviour.SweepArmRActive = false;
				}
			}
			EventManager<string>.Invoke("BossPartDestroyed", AnimationHandle);
		}
		else
		{
			EventManager<string>.Invoke("BossHit", AnimationHandle);
		}
	}

	void ChangeBossStage(BossStage stage)
	{
		switch (stage)
		{
		case BossStage.SweeperConstruct:
			PartHealth = _originalPartHealth;
			break;
		case BossStage.FlamerConstruct:
			PartHealth = _originalPartHealth;
			break;
		default:
			break;
		}
	}
}
