/*
 * Kills any living player who enters the trigger by flattening; dead players are ignored.
 */
using UnityEngine;

public class Pitt : MonoBehaviour {

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player")) 
		{
			PlayerBehaviour PB = other.GetComponent<PlayerBehaviour>();
			if(PB.PlayerState != PlayerStates.Dead ) 
				PB.Kill(KillingMethods.Flatten);
		}
	}
}
