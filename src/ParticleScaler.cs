/*
 * Multiplies start speed, start size and gravity modifier of this object's and its children's
 * particle systems by one factor.
 */
using UnityEngine;

public class ParticleScaler : MonoBehaviour {
	 public void ReScale(float scale)
	{
		ParticleSystem[] systems = this.GetComponentsInChildren<ParticleSystem>(); 

		foreach(ParticleSystem sys in systems)
		{ 
			sys.startSpeed = sys.startSpeed * scale; 
			sys.startSize = sys.startSize * scale; 
			sys.gravityModifier = sys.gravityModifier * scale; 
		}
	}
}
