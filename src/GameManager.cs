using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the registered boss, camera and racers and runs the game state machine: every change is
/// raised as "GameState" before it is stored, so listeners read GameState as the state being left.
/// </summary>
public class GameManager : MonoBehaviour
{
    private static GameManager instance;

    public GameObject CharacterPrefab;

    public BossInfo Boss;
    public CameraInfo Cam;
    public int AmountOfPlayers;
    public GameStates LastGameState;
    public float StateTimer;

    private const int _maxPlayers = 2;
    private PlayerInfo[] _players = new PlayerInfo[_maxPlayers];
    private float[] _distanceRun = new float[_maxPlayers];
    private Vector3[] _lastPosition = new Vector3[_maxPlayers];
    private GameStates _gameState = GameStates.MainMenu;
    private Vector3 _secondPlayerOffset = new Vector3(4f, 0f, 0f);

    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameManager>();
                if (instance == null)
                {
                    GameObject container = new GameObject();
                    container.hideFlags = HideFlags.HideAndDontSave;
                    instance = container.AddComponent<GameManager>();
                }
            }

            return instance;
        }
    }

    public GameStates GameState
    {
        get
        {
            return _gameState;
        }
        set
        {
            EventManager<GameStates>.Invoke("GameState", value);
            LastGameState = _gameState;
            _gameState = value;
            StateTimer = 0f;
            // The world holds still while paused.
            Time.timeScale = value == GameStates.PauzeMenu ? 0f : 1f;

            // Coming back from the pause menu resumes the round without starting or ending it again.
            if (LastGameState == GameStates.PauzeMenu)
            {
                return;
            }
            switch (value)
            {
                case GameStates.OnePlayer:
                case GameStates.TwoPlayer:
                    if (LastGameState == GameStates.Intro)
                    {
                        EventManager.Invoke("GameStarted");
                        Boss.behaviour.CurrentStage = BossStage.Shooter;
                    }
                    break;
                case GameStates.GameOver:
                    EventManager.Invoke("LostGame");
                    SaveHighScore();
                    break;
                case GameStates.GameWin:
                    EventManager.Invoke("BossBeaten");
                    SaveHighScore();
                    break;
            }
        }
    }

    /// <summary>How far the racer in front has run since play began.</summary>
    public float DistanceTravelled
    {
        get { return Mathf.Max(_distanceRun[0], _distanceRun[1]); }
    }

    void Update()
    {
        StateTimer += Time.deltaTime;

        if (GameState == GameStates.Intro && Input.GetButtonDown("SkipIntro"))
        {
            EventManager.Invoke("SkipIntro");
            Boss.movement.SkipIntro();
        }

        if (IsPlaying())
        {
            for (int i = 0; i < _maxPlayers; i++)
            {
                if (_players[i] != null && _players[i].behaviour.PlayerState != PlayerStates.Dead)
                {
                    Vector3 step = _players[i].transform.position - _lastPosition[i];
                    step.y = 0f;
                    _distanceRun[i] += step.magnitude;
                }
            }
        }
        for (int i = 0; i < _maxPlayers; i++)
        {
            if (_players[i] != null)
            {
                _lastPosition[i] = _players[i].transform.position;
            }
        }
    }

    public bool IsPlaying()
    {
        return GameState == GameStates.OnePlayer || GameState == GameStates.TwoPlayer;
    }

    /// <summary>From the intro until the round is over; not in the menus.</summary>
    public bool IsInGame()
    {
        return GameState != GameStates.MainMenu && GameState != GameStates.PauzeMenu;
    }

    public void SetBoss(GameObject boss)
    {
        Boss = new BossInfo(boss);
    }

    public void SetCamera(GameObject cameraObject)
    {
        Cam = new CameraInfo(cameraObject);
    }

    public void SetPlayer(GameObject player, int playerNumber)
    {
        _players[playerNumber] = new PlayerInfo(player);
        _lastPosition[playerNumber] = player.transform.position;
    }

    public PlayerInfo GetPlayer(int playerNumber)
    {
        return _players[playerNumber];
    }

    /// <summary>A slot a racer, null where there is none.</summary>
    public PlayerInfo[] GetPlayers()
    {
        return _players;
    }

    /// <summary>The living racer that has run the farthest; player 0 when none lives.</summary>
    public PlayerInfo GetFirstPlayer()
    {
        PlayerInfo first = _players[0];
        float farthest = -1f;
        for (int i = 0; i < _maxPlayers; i++)
        {
            if (_players[i] != null && _players[i].behaviour.PlayerState != PlayerStates.Dead && _distanceRun[i] > farthest)
            {
                first = _players[i];
                farthest = _distanceRun[i];
            }
        }
        return first;
    }

    public PlayerInfo GetRandomPlayer()
    {
        return _players[Random.Range(0, AmountOfPlayers)];
    }

    public void StartOnePlayer()
    {
        AmountOfPlayers = 1;
        InitPlayer(GetPlayer(0), 0);
        EventManager.Invoke("GameOnePlayerStart");
        GameState = GameStates.Intro;
    }

    /// <summary>
    /// The second racer comes in after the intro has begun, since its scripts read their animators
    /// only at their Start; it gets the track the first racer has been given and is registered at
    /// once, so the pieces laid on "GameTwoPlayerStart" hand it their paths too.
    /// </summary>
    public void StartTwoPlayer()
    {
        AmountOfPlayers = 2;
        PlayerInfo first = GetPlayer(0);
        InitPlayer(first, 0);
        EventManager.Invoke("GameTwoPlayerStart");
        GameState = GameStates.Intro;

        GameObject second = Instantiate(CharacterPrefab, first.transform.TransformPoint(_secondPlayerOffset), first.transform.rotation);
        SetPlayer(second, 1);
        PlayerMovement movement = second.GetComponent<PlayerMovement>();
        movement.SetPathArray(first.movement._splinePath.GetSplines());
        second.GetComponent<PlayerBehaviour>().Init(1);
        movement.Init(1);
    }

    public void EndGame()
    {
        // A round left from the pause menu must not leave the fresh scene still.
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private void InitPlayer(PlayerInfo player, int playerNumber)
    {
        player.behaviour.Init(playerNumber);
        player.movement.Init(playerNumber);
    }

    /// <summary>Ranks the distance into the saved scores "1" (best) to "10".</summary>
    private void SaveHighScore()
    {
        int score = (int)DistanceTravelled;
        for (int rank = 1; rank <= 10; rank++)
        {
            int saved = PlayerPrefs.GetInt(rank.ToString(), 0);
            if (score > saved)
            {
                PlayerPrefs.SetInt(rank.ToString(), score);
                score = saved;
            }
        }
    }
}
