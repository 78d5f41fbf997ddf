/*
 * Builds a track from a start piece followed by prefab pieces, each placed so its StartPoint meets
 * the previous piece's EndPoint, and keeps ten slots filled. A start event fills slot 0 with the
 * start piece and slots 1 to 9 with uniform random picks. During play, FixedUpdate refills any
 * slot whose piece was destroyed, choosing by a difficulty that rises with time. _spawnPoint
 * always moves to the newest piece's EndPoint.
 */
using UnityEngine;
using System.Collections;

public class RandomGeneratorBig : MonoBehaviour {

	const int _maxParts = 10;
	public GameObject[] Parts;
	GameObject[] _listParts = new GameObject[_maxParts];
	public GameObject StartPiece;
	Transform _spawnPoint;
	int _arraySize;
	private GameManager GM;
	
	// Use this for initialization
	void Awake () {
        GM = GameManager.Instance;
    }

    void Start () {

		_spawnPoint = this.transform;
		
	}

    void OnEnable()
    {
        EventManager.AddEvent("GameOnePlayerStart", Startup);
        EventManager.AddEvent("GameTwoPlayerStart", Startup);
    }

    void OnDisable()
    {
        EventManager.RemoveEvent("GameOnePlayerStart", Startup);
        EventManager.RemoveEvent("GameTwoPlayerStart", Startup);
    }

    void AddStart()
	{
		GameObject newPart = Instantiate(StartPiece);
        newPart.SetActive(true);		_listParts[0] = newPart;
		newPart.transform.position = _spawnPoint.position;
		newPart.transform.rotation = _spawnPoint.rotation;
		_spawnPoint = newPart.transform.Find("EndPoint");
	}
	
	void AddPiece(int partNumber, int position)
	{
		GameObject newPart = Instantiate(Parts[partNumber]);
        newPart.SetActive(true);
        _listParts[position] = newPart;
        newPart.transform.rotation = Quaternion.LookRotation(_spawnPoint.forward);
		// Rotation is set first, so the StartPoint offset is measured in the new orientation.
		// Subtracting that offset puts StartPoint exactly on the spawn point.
		newPart.transform.position = _spawnPoint.position - (newPart.transform.Find("StartPoint").position - newPart.transform.position);
		_spawnPoint = newPart.transform.Find("EndPoint");
	}
	
	void FixedUpdate () {
        if (!GM.IsPlaying())
            return;

		for (int i = 0; i < _maxParts; i++) {
			if (_listParts[i] == null) {
				AddPiece(Difficulty(), i);
			}
		}
	}

	int Difficulty()
	{
		// Progress adds one per real minute since startup, capped at 50. With 3 minutes and a roll
		// of 12, diff starts at 15.
		int progress = (int)Mathf.Clamp(Time.realtimeSinceStartup/60,0,50f);
		System.Random rnd = new System.Random();
		int rand = rnd.Next(50);
		int diff = progress + rand;
		System.Collections.ArrayList temp = new System.Collections.ArrayList();

        // The parts at diff; with none, diff is lowered by one, down to 0.
        while (temp.Count == 0 && diff >= 0)
        {
            for (int i = 0; i < _arraySize; i++)
            {
                if (Parts[i].GetComponent<PartScript>().Difficulty == diff)
                {
                    temp.Add(i);
                }
            }
            diff = diff - 1;
        }

		// With no part at or below the rolled difficulty it falls back to part 0.
		if (temp.Count == 0)
		{
			return 0;
		}
		if (temp.Count == 1) 
		{
			return (int)temp[0];
		}
		else
		{
		int ran = rnd.Next(temp.Count);
		return (int)temp[ran];
		}
	}
	
	void Startup()
	{
		AddStart ();
		// _arraySize is set here, so Difficulty only sees parts after a start event.
		_arraySize = Parts.Length;
		System.Random rnd = new System.Random();
		for (int i = 0; i < (_maxParts -1); i++)
		{
			int rand = rnd.Next(_arraySize);
			AddPiece(rand, i+1);
		}
	}
}
