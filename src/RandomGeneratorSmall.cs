/*
 * Builds a track by chaining level sections end to end. Start collects candidate sections from the
 * children of a LevelSections object, places the start piece, then fills every remaining slot.
 * FixedUpdate refills any slot that has become null, but only while the game manager reports
 * playing. Each new piece is aligned so that its spline start sits at the current spawn point, and
 * the spawn point then moves to that piece's end point.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;

public class RandomGeneratorSmall: MonoBehaviour
{
    /// <summary>
    /// Sets the size of _listParts: slot 0 holds the start piece and slots 1 to 19 hold generated
    /// sections.
    /// </summary>
    const int _maxParts=20;
    public GameObject StartPiece;
    public GameObject LevelSectionsObject;
    private ArrayList Parts = new ArrayList();
    GameObject[] _listParts= new GameObject[_maxParts];
    /// <summary>
    /// Begins at this object's transform and is replaced by the end point of each placed piece, so
    /// pieces must be added in track order.
    /// </summary>
    Transform _spawnPoint;
    int _arraySize;
    int _lastPiece;
    GameManager GM;
    void Awake ()
    {
        GM = GameManager.Instance;
    }
    void Start ()
    {
        _spawnPoint = transform;
        LoadPieces();
        Startup();
        
        
    }
    void AddStart () {
        GameObject tempObject = Instantiate(StartPiece);
        tempObject.SetActive(true);
        _listParts[0]=tempObject;
        tempObject.transform.position = _spawnPoint.position;
        tempObject.transform.rotation = _spawnPoint.rotation;
        _spawnPoint = tempObject.transform.Find ("EndPoint");

    }
    void AddPiece(int partNumber, int position) {
        int attempts = 0;
        // When more than one section exists, it rerolls up to five times to avoid repeating the
        // previous section, so a repeat can still happen.
        while (partNumber == _lastPiece && _arraySize > 1 && attempts < 5) {
            partNumber = Difficulty();
            attempts++;
        }
        _lastPiece = partNumber;

        GameObject tempObject = Instantiate((GameObject)Parts[partNumber]);
        tempObject.SetActive(true);
        tempObject.transform.SetParent(transform);
        _listParts[position] = tempObject;
        VisualWaypoints wayPointsScript = tempObject.GetComponent<PartScript>().WayPoints;

        // This is the offset of the spline's start from the waypoint object, expressed in the
        // frame of the spline's starting direction.
        Vector3 worldPosition = wayPointsScript.SplinePath.GetPoint(0) - wayPointsScript.transform.position;
        worldPosition = Quaternion.LookRotation(wayPointsScript.SplinePath.GetDirection(0)) * worldPosition;
        worldPosition.y = -worldPosition.y; //mirror it back
        // Applies that offset relative to the spawn point, facing along its forward.
        Matrix4x4 matrix = Matrix4x4.TRS(_spawnPoint.position, Quaternion.LookRotation(_spawnPoint.forward), Vector3.one);
        tempObject.transform.position = matrix.MultiplyPoint3x4(worldPosition);
        Quaternion worldQuat = Quaternion.LookRotation(_spawnPoint.forward);
        // Cancels the spline's starting heading and applies the spawn point's forward, so the
        // track keeps its direction across the joint.
        worldQuat *= Quaternion.Inverse(Quaternion.LookRotation(wayPointsScript.SplinePath.GetDirection(0)));
        tempObject.transform.rotation = worldQuat;
        
        _spawnPoint = tempObject.transform.Find("WaypointSystem/EndPoint(Clone)");
        if (_spawnPoint == null)
            Debug.LogError("Couldn't find EndPoint for part: " + tempObject.name);
    }
    void FixedUpdate() {
        if (!GM.IsPlaying())
            return;
        // Scans every slot and fills any empty one with a newly chosen section.
        for (int i =0; i < _maxParts; i++) {
            if(_listParts[i] == null)
            AddPiece(Difficulty(), i);
        }
        
    }
    
    int Difficulty(int iterations = 0)
    {
        if (_arraySize == 1)
        {
            Debug.Log("Only 1 part available.");
            return 0;
        }

        // The rating rises by one per minute of real time and is capped at 6. Adding dif, from 0
        // to 4, gives a target from 0 to 10. For example, after 150 s the rating is 2.5, and with
        // dif 3 the sum is 5.5, which truncates to 5.
        float rating = Mathf.Clamp(Time.realtimeSinceStartup/60, 0, 6);
        float dif = UnityEngine.Random.Range(0, 5);
        int roundedDif = (int)(rating + dif);

        ArrayList possibilities = new ArrayList();

        for (int i = 0; i < _arraySize; i++)
        {
            if (((GameObject)Parts[i]).GetComponent<PartScript>().Difficulty == roundedDif)
                possibilities.Add(i);

        }
        // When no section matches the target, it retries with a new random dif up to five times,
        // then falls back to index 0.
        if (possibilities.Count == 0)
        {
            if (iterations < 5)
                return Difficulty(iterations + 1);
            else
                return 0;
        }
        if (possibilities.Count == 1)
        {
            return (int)possibilities[0];
        }

        int index = UnityEngine.Random.Range(0, possibilities.Count);
        return (int)possibilities[index];

    }
    void LoadPieces()
    {
        if (LevelSectionsObject == null)
        {

            LevelSectionsObject = GameObject.Find("LevelSections");
            if (LevelSectionsObject == null)
            {
                Debug.Log("RandomGenerator: No LevelSections-object found. If a new scene, did you already save it?");
                return;
            }
        }
        foreach (Transform child in LevelSectionsObject.transform)
        {
            // Only children whose names contain one of these substrings are used. Scaled children
            // are skipped with a warning.
            if (child.name.Contains("LV") || child.name.Contains("TDM") || child.name.Contains("ET") || child.name.Contains("LB"))
            {
                if (!Mathf.Approximately(child.localScale.x, 1) || !Mathf.Approximately(child.localScale.y, 1) || !Mathf.Approximately(child.localScale.z, 1))
                {
                    Debug.LogWarning("LevelSection: " + child.name + " is scaled, please remove all scaling! Section not loaded for now.");
                    continue;
                }
                Parts.Add(child.gameObject);
            }
            
            
            
        }
    }
    void Startup()
    {
        
        AddStart();
        // This must be set before the first Difficulty call, because Difficulty and AddPiece read
        // it.
        _arraySize = Parts.Count;
        for (int i = 0; i < _maxParts - 1; i++)
        {
           
            AddPiece(Difficulty(), i + 1);
        }
        
    }
}
