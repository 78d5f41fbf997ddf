using UnityEngine;

/// <summary>
/// Passes damage from a separate collider to one BossPart, so both share one health value and the
/// same stage rules.
/// </summary>
public class BossPartHelper : MonoBehaviour, IDamage
{
	public BossPart BaseObject;



	// Damages the boss at a specific position
	public void DamagePosition(float damage, Vector3 position)
	{
		BaseObject.DamagePosition(damage, position);
	}



	// Damages the boss
	public void Damage(float damage)
	{
		BaseObject.Damage(damage);
	}
}
