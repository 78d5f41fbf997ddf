using UnityEngine;

public class CameraControl : MonoBehaviour {

	private float _forwardSpeed = 5f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Moves along world forward at a fixed 5 units per second, whatever the frame rate.
		transform.position += Vector3.forward * _forwardSpeed * Time.deltaTime;	
	}
}
