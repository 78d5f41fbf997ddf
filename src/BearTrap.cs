using UnityEngine;

public class BearTrap : MonoBehaviour
{
    public float TimeStill = 1f;

    private float _timer;
    private bool _hasTriggered;
    private PlayerBehaviour PB;
    private PlayerStates _oldState;

    private void OnTriggerEnter(Collider other)
    {
        // Triggers once per hold. It saves the player's current state so that state can be
        // restored later.
        if (other.CompareTag("Player") && !_hasTriggered)
        {
            SendMessage("PlaySound", SendMessageOptions.DontRequireReceiver);
            PB = other.GetComponent<PlayerBehaviour>();
            _oldState = PB.PlayerState;
            PB.PlayerState = PlayerStates.Trapped;
            _hasTriggered = true;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Time adds up only while the trap is triggered and a collider stays inside it. Once it
        // passes TimeStill seconds, the saved state comes back, unless the player died meanwhile.
        if (_hasTriggered)
        {
            _timer += Time.deltaTime;
        }

        if (_timer > TimeStill)
        {
            if (_hasTriggered)
            {
                if (PB.PlayerState != PlayerStates.Dead)
                    PB.PlayerState = _oldState;
                _hasTriggered = false;
                _timer = 0f;
            }
        }
    }
}
