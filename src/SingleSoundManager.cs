using UnityEngine;

/// <summary>
/// Plays one sound at this object's position when asked, directly or by SendMessage("PlaySound").
/// </summary>
public class SingleSoundManager : MonoBehaviour
{
    public AudioSettings Settings;

    public void PlaySound()
    {
        Common.PlayClipAt(Settings, transform.position);
    }
}
