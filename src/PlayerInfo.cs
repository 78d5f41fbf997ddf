using UnityEngine;

/// <summary>
/// A registered racer: its transform, scripts and the animators of its deer and squirrel.
/// </summary>
public class PlayerInfo
{
    public Transform transform;
    public PlayerBehaviour behaviour;
    public PlayerMovement movement;
    public Animator deerAnimator;
    public Animator squirrelAnimator;

    public PlayerInfo(GameObject player)
    {
        transform = player.transform;
        behaviour = player.GetComponent<PlayerBehaviour>();
        movement = player.GetComponent<PlayerMovement>();
        deerAnimator = transform.Find("Deer").GetComponent<Animator>();
        squirrelAnimator = transform.Find("Squirrel").GetComponent<Animator>();
    }
}
