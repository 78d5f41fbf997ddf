/*
 * Handles the collisions of a thrown object according to its tag. An object tagged Obstruction
 * freezes in place the first time it touches Ground. One tagged PlayerProjectile sets _hasHit when
 * it strikes a BossPart and destroys itself on Ground. Every instance is destroyed after 20
 * seconds.
 */
using UnityEngine;

public class ProjectileBehaviour : MonoBehaviour
{
    private bool _hasLanded;
    public bool _hasHit;
    [Range(1f, 100f)]
    public float Damage = 1f;
    public AudioClip[] HitSounds;

	void Start ()
     {
        Destroy(gameObject, 20f);
    }

    void Update()
    {

    }

    void OnCollisionEnter(Collision info)
    {
        // If it is a treesap mine, it waits untill it encounters the ground to enable
        if (gameObject.CompareTag("Obstruction") && info.collider.CompareTag("Ground") && !_hasLanded)
        {
            _hasLanded = true;
            // Kinematic and with gravity off, the mine stays where it landed and is no longer
            // moved by physics.
            GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<Rigidbody>().useGravity = false;
        }

        if (gameObject.CompareTag("PlayerProjectile"))
        {
            // Only the first contact point of the collision is checked.
            if (info.contacts[0].otherCollider.CompareTag("BossPart") && !_hasHit)
            {
                _hasHit = true;
            }
            if (info.contacts[0].otherCollider.CompareTag("Ground") && !_hasLanded)
            {
                _hasLanded = true;
                Destroy(gameObject);
            }
        }
    }
}
