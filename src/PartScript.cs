/*
 * Checks that a spawned track piece carries a waypoint system with at least one waypoint. On Start
 * it hands the piece's spline path to the boss movement, the camera follow and each present
 * player. Only clones other than the start piece's clone do this, since Awake and Start both test
 * the object name.
 */
using UnityEngine;

public class PartScript : MonoBehaviour {
	[Range(0, 10)]
	public int Difficulty;
	public Transform[] Nodes;
	public VisualWaypoints WayPoints;
	private GameManager GM;
	
	void Awake()
	{
	
        
		GM = GameManager.Instance;
        // Scene originals lack the "(Clone)" suffix, so only spawned copies are checked.
        if (this.gameObject.name != "Start(Clone)"  && this.gameObject.name.Contains("(Clone)"))
        {
            if (WayPoints == null)
            {
                WayPoints = this.GetComponentInChildren<VisualWaypoints>();
                if (WayPoints == null)
                {
                    Debug.LogError("No WaypointSystem found inside: " + gameObject.name);
                }
            }

            if (WayPoints.SplinePath.GetListSize() <= 0)
            {
                Debug.LogError("No Waypoints found inside: " + gameObject.name + ". Please add waypoints before playing.");
            }
            
        }
	}
	
	void Start () {
		if (this.gameObject.name != "Start(Clone)"  && this.gameObject.name.Contains("(Clone)")) {
			RegisterPathNodes();
		}
	}
	
	void OnEnable() {
	}

	
	void RegisterPathNodes() {
        // Each new piece hands its spline path to the boss movement, the camera follow and the racers.
        GM.Boss.movement.SetPathArray(WayPoints.SplinePath.GetSplines());
        GM.Cam.follow.SetPathArray(WayPoints.SplinePath.GetSplines());
        // Empty player slots are skipped, so a one-player game still works.
        foreach (PlayerInfo player in GM.GetPlayers())
            if (player != null)
                player.movement.SetPathArray(WayPoints.SplinePath.GetSplines());
    }
	
	public Transform[] GetNodes()
	{
		return Nodes;
	}
}
