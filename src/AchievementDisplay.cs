/*
 * Hides its own GameObject once its timer passes five seconds. Each "SetTime" event received while
 * enabled restarts the count from zero.
 */
using UnityEngine;

public class AchievementDisplay : MonoBehaviour {

    private float _timer;

	private void Start ()
	{
	
	}
	
	private void Update ()
	{
	    _timer += Time.deltaTime;
	    // The timer is not cleared on enable. After a hide, the object hides again on its next
	    // frame unless "SetTime" arrives first.
	    if (_timer > 5)
	    {
            gameObject.SetActive(false);
	    }
	}

    private void SetTime()
    {
        _timer = 0f;
    }

    private void OnEnable()
    {
        EventManager.AddEvent("SetTime", SetTime);
    }

    private void OnDisable()
    {
        EventManager.RemoveEvent("SetTime", SetTime);
    }
}
