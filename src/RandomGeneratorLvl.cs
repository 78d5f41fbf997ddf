/*
 * Builds a track of ten pieces as a chain, placing each new piece's StartPoint on the previous
 * piece's EndPoint. On Start, candidate pieces are collected from children of the scene object
 * named LevelSections whose names contain one of four tags. A start event lays the start piece and
 * nine random ones, and during play FixedUpdate refills any destroyed slot.
 */
using UnityEngine;
using System.Collections;

public class RandomGeneratorLvl : MonoBehaviour
{

    const int _maxParts = 10;
    System.Collections.ArrayList Parts = new System.Collections.ArrayList();
    GameObject[] _listParts = new GameObject[_maxParts];
    public GameObject StartPiece;
    Transform _spawnPoint;
    int _arraySize;
    private GameManager GM;
    /// <summary>
    /// Static, so every instance shares it and it is seeded once.
    /// </summary>
    private static System.Random _random = new System.Random();

    void Awake()
    {
        GM = GameManager.Instance;
    }

    void Start()
    {
        // Spawning starts from this object's own transform.
        _spawnPoint = this.transform;
        LoadPieces();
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
        newPart.SetActive(true); _listParts[0] = newPart;
        newPart.transform.position = _spawnPoint.position;
        newPart.transform.rotation = _spawnPoint.rotation;
        _spawnPoint = newPart.transform.Find("EndPoint");
    }

    void AddPiece(int partNumber, int position)
    {
        GameObject newPart = Instantiate((GameObject)Parts[partNumber]);
        newPart.SetActive(true);
        _listParts[position] = newPart;
        newPart.transform.rotation = Quaternion.LookRotation(_spawnPoint.forward);
        // The offset is taken after rotating, so the piece's StartPoint lands on the spawn point
        // in the new orientation.
        newPart.transform.position = _spawnPoint.position - (newPart.transform.Find("StartPoint").position - newPart.transform.position);
        _spawnPoint = newPart.transform.Find("EndPoint");
    }

    void FixedUpdate()
    {
        if (!GM.IsPlaying())
            return;

        for (int i = 0; i < _maxParts; i++)
        {
            if (_listParts[i] == null)
            {
                // Replacement pieces are picked uniformly from every loaded part, by one generator
                // that lasts, so slots emptied together get their own picks.
                int rand = _random.Next(_arraySize);
                AddPiece(rand, i);
            }
        }
    }

    void LoadPieces()
    {
        // AddPiece instantiates these children and activates each copy.
        foreach (Transform child in GameObject.Find("LevelSections").transform)
        {
            if (child.name.Contains("LV") || child.name.Contains("TDM") || child.name.Contains("ET") || child.name.Contains("LB"))
            {
                Parts.Add(child.gameObject);
                Debug.Log("Added");
            }
        }
    }

    void Startup()
    {
        AddStart();
        // Count is fixed at the start event, and pieces are drawn uniformly from 0 to Count minus
        // 1.
        _arraySize = Parts.Count;
        System.Random rnd = new System.Random();
        for (int i = 0; i < (_maxParts - 1); i++)
        {
            int rand = rnd.Next(_arraySize);
            AddPiece(rand, i + 1);
        }
    }
}
