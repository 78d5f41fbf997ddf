using UnityEngine;

/// <summary>
/// Node transforms are assigned in the inspector, and nothing happens on trigger.
/// </summary>
public class TestTrigger : MonoBehaviour 
{
	public Transform[] _pathNodesArr;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	void OnTriggerEnter(Collider other)
	{

	}
}
