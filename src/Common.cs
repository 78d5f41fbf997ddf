using UnityEngine;

/// <summary>
/// Shared calculations: launch velocities, distances between racers and boss, and sound set-up.
/// </summary>
public static class Common
{
    /// <summary>
    /// The velocity that, leaving at the given elevation in degrees under Physics.gravity, lands on
    /// the displacement. Where that elevation cannot reach the target, the elevation halfway between
    /// the target's own and straight up is used.
    /// </summary>
    public static Vector3 CalculateLaunchingVelocity(Vector3 displacement, float angle)
    {
        float gravity = -Physics.gravity.y;
        Vector3 flat = new Vector3(displacement.x, 0f, displacement.z);
        float distance = flat.magnitude;
        float height = displacement.y;

        float targetAngle = Mathf.Atan2(height, distance) * Mathf.Rad2Deg;
        if (angle <= targetAngle)
        {
            angle = (targetAngle + 90f) / 2f;
        }
        float radians = angle * Mathf.Deg2Rad;
        if (distance < 0.001f)
        {
            return Vector3.up * Mathf.Sqrt(2f * gravity * Mathf.Max(height, 0f));
        }

        // From height = d tan(a) - g d^2 / (2 v^2 cos^2(a)).
        float speed = Mathf.Sqrt(gravity * distance * distance / (2f * Mathf.Cos(radians) * Mathf.Cos(radians) * (distance * Mathf.Sin(radians) / Mathf.Cos(radians) - height)));
        return flat / distance * speed * Mathf.Cos(radians) + Vector3.up * speed * Mathf.Sin(radians);
    }

    /// <summary>The distance to the hindmost living racer, the one nearest to the position; 0 when none lives.</summary>
    public static float CalculateDistanceToLastPlayer(Vector3 position)
    {
        float nearest = float.MaxValue;
        foreach (PlayerInfo player in GameManager.Instance.GetPlayers())
        {
            if (player != null && player.behaviour.PlayerState != PlayerStates.Dead)
            {
                nearest = Mathf.Min(nearest, Vector3.Distance(position, player.transform.position));
            }
        }
        return nearest == float.MaxValue ? 0f : nearest;
    }

    public static float CalculateDistanceToBoss(Vector3 position)
    {
        return Vector3.Distance(position, GameManager.Instance.Boss.transform.position);
    }

    public static void SetupAudioSource(AudioSettings settings)
    {
        Setup(settings.source, settings);
    }

    /// <summary>
    /// Plays a random clip of the settings: through their own source where one is set, else through a
    /// temporary source at the position, named after the clip and removed when the clip has ended.
    /// </summary>
    public static void PlayClipAt(AudioSettings settings, Vector3 position)
    {
        if (settings.sounds.Length == 0)
        {
            return;
        }
        AudioClip clip = settings.sounds[Random.Range(0, settings.sounds.Length)];
        AudioSource source = settings.source;
        if (source == null)
        {
            GameObject temporary = new GameObject(clip.name);
            temporary.transform.position = position;
            source = temporary.AddComponent<AudioSource>();
        }
        Setup(source, settings);
        source.clip = clip;
        source.Play();
        if (settings.source == null)
        {
            Object.Destroy(source.gameObject, clip.length / Mathf.Abs(source.pitch));
        }
    }

    /// <summary>The saved volume of a sound type, 1 where none is saved.</summary>
    public static float GetSoundVolumeFor(SoundTypes type)
    {
        return PlayerPrefs.GetFloat(type + "Volume", 1f);
    }

    public static void QuitGame()
    {
        Application.Quit();
    }

    private static void Setup(AudioSource source, AudioSettings settings)
    {
        source.volume = GetSoundVolumeFor(settings.type) * settings.volume;
        source.pitch = Random.Range(settings.pitchRange.x, settings.pitchRange.y);
        if (settings.use3dLinearRollOff)
        {
            source.rolloffMode = AudioRolloffMode.Linear;
        }
    }
}
