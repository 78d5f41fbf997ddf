/*
 * Kills a living player entering the trigger while the boss sweeps, and sends PlaySound on any
 * player contact during a sweep, dead or alive.
 */
using UnityEngine;

public class BossSawblade : MonoBehaviour
{
	GameManager GM;



	void Awake()
	{
		GM = GameManager.Instance;
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player") && GM.Boss.behaviour.ActionState == BossActionStates.Sweep)
		{
			PlayerBehaviour PB = other.GetComponent<PlayerBehaviour>();
			if (PB.PlayerState != PlayerStates.Dead)
			{
				PB.Kill(KillingMethods.SawBlade);
			}
            gameObject.SendMessage("PlaySound", SendMessageOptions.DontRequireReceiver);
        }
	}


}
