/*
 * Spawns the first obstacle prefab at a launch point on a timer. Each shot moves along this
 * launcher's forward axis, plus the parent's velocity measured from its position change every
 * physics step, so shots keep the carrier's motion.
 */
using UnityEngine;
 
public class BossProjectileLauncherOld : MonoBehaviour
{
	public GameObject LaunchPoint;
    public float LaunchingRate = 5.0f;
    public float LaunchingVelocity = 50;
	public GameObject[] Obstacles;
    private float _launchTimer = 0;
	private GameObject _monster; // parent gameobject
	Vector3 _lastPos = Vector3.zero;
	Vector3 _currentVelocity = Vector3.zero;
	
    private void Start()
    {
		_monster = transform.parent.gameObject;
		_lastPos = _monster.transform.position;
    }
   
    void FixedUpdate() {
        _launchTimer += Time.deltaTime;		
		TrackVelocity();
		
        // A shot fires in the last step before each multiple of LaunchingRate. With a rate of 5
        // and a 0.02 step, that is when the timer modulo 5 reaches 4.98 or more.
        if (_launchTimer % LaunchingRate >= (LaunchingRate - Time.deltaTime))
        {
            ShootObstacle();
        }
    }
	
	private void TrackVelocity()
	{
		_currentVelocity = (_monster.transform.position - _lastPos) / Time.deltaTime;
		_lastPos = _monster.transform.position;
	}
	
	void ShootObstacle()
	{
		GameObject newObs = Instantiate(Obstacles[0]);
        newObs.transform.position = LaunchPoint.transform.position;
        newObs.transform.rotation = LaunchPoint.transform.rotation;
        newObs.GetComponent<Rigidbody>().velocity = transform.forward * LaunchingVelocity + _currentVelocity;
		newObs.GetComponent<Rigidbody>().angularVelocity = (Vector3.left * 10);
		Destroy(newObs, 20);
	}
}
