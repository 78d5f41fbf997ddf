using UnityEngine;

public class Bouncy : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Scale pulses between 18 and 22 at 7 radians per second, and height is always three
		// quarters of width.
		float temp = 20 + Mathf.Sin(Time.time * 7) * 2;
		transform.localScale = new Vector3(temp,temp*.75f,10);
	}
}
