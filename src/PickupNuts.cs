/*
 * On the first player contact, adds NutsToAdd nuts, asks any PlaySound receiver on this object for
 * a sound, fires the per-player event and removes the pickup.
 */
using UnityEngine;

public class PickupNuts : MonoBehaviour {

	public int NutsToAdd = 5;
	private bool _hasDelivered = false;

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag ("Player") && !_hasDelivered) 
		{
			this.gameObject.SendMessage("PlaySound", SendMessageOptions.DontRequireReceiver);
			_hasDelivered = true;
			PlayerBehaviour PB = other.GetComponent<PlayerBehaviour>();
			PB.AmountOfNuts += NutsToAdd;
			//Notify GUI
			EventManager.Invoke("ExtraNuts" + PB.PlayerNumber);
			Destroy(gameObject);
		}
	}
}
