/*
 * Writes 0 to all four achievement keys on Start, clearing the flags that Achievements reads.
 */
using UnityEngine;

public class AchievementsReset : MonoBehaviour {

	void Start ()
	{
        PlayerPrefs.SetInt("You beat the boss", 0);
		PlayerPrefs.SetInt("Blitzkrieg", 0);
		PlayerPrefs.SetInt("You're boring", 0);
		PlayerPrefs.SetInt("Do you even play?", 0);
	}
	
	void Update () {
	
	}
}
