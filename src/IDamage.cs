/*
 * Defines a damage contract: take plain damage, or damage applied at a Vector3 position.
 */
using UnityEngine;
public interface IDamage
{
    void DamagePosition(float damage, Vector3 position);
    void Damage(float damage);
}
