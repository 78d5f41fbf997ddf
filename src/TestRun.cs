/*
 * Moves the object forward at velocity units per second, each physics step.
 */
using UnityEngine;

public class TestRun : MonoBehaviour 
{
	
	public float velocity = 10;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	void FixedUpdate ()
    {
		transform.position += transform.forward * velocity * Time.deltaTime; 
	}
}
