using UnityEngine;

/// <summary>
/// The registered boss: its transform, scripts and animator.
/// </summary>
public class BossInfo
{
    public Transform transform;
    public BossBehaviour behaviour;
    public BossMovement movement;
    public Animator animator;

    public BossInfo(GameObject boss)
    {
        transform = boss.transform;
        behaviour = boss.GetComponent<BossBehaviour>();
        movement = boss.GetComponent<BossMovement>();
        animator = boss.GetComponentInChildren<Animator>();
    }
}
