using UnityEngine;

public class PickUpVisual : MonoBehaviour {

	[Range(1,50)]
	public float HeightInv = 20;

	[Range(0,10)]
	public float Speed = 5.0f;

	[Range(0,5)]
	public float RotateSpeed = 2;


	// Use this for initialization
	void Start () 
	{
		transform.Translate (0, 5/HeightInv, 0);
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Each frame moves by sin divided by HeightInv, so a larger HeightInv gives a smaller bob.
		// With 20 the move is at most 0.05 per frame.
		transform.Translate (0, Mathf.Sin(Time.realtimeSinceStartup * Speed)/HeightInv, 0);
		transform.Rotate (Vector3.up,RotateSpeed);
	}
}
