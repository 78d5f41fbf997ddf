/*
 * Adds SapToAdd tree sap to the touching player and fires that player's numbered GUI event.
 */
using UnityEngine;

public class PickUpTreeSap : MonoBehaviour {

	public int SapToAdd = 1;
	private bool _hasDelivered = false;

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player") && !_hasDelivered) 
		{
			// Destroy is deferred, so this flag blocks a second delivery within the same frame.
			_hasDelivered = true;
			PlayerBehaviour PB = other.GetComponent<PlayerBehaviour>();
			PB.AmountOfTreeSap+= SapToAdd;
			//Notify GUI
			EventManager.Invoke("ExtraTreesap" + PB.PlayerNumber);
			Destroy(gameObject);
		}
	}
}
