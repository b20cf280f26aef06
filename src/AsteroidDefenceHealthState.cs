/*
 * Inspector-set pairing of a game object with a health fraction threshold for showing it.
 */
using UnityEngine;

[System.Serializable]
internal class AsteroidDefenceHealthState
{
	public GameObject showGameObject;
	
	[Range(0.0f, 1.0f)]
	[Tooltip("Will show the gameobject if the health is above this value and there is no other active health state")]
	public float healthPercentage = 1.0f;
}
