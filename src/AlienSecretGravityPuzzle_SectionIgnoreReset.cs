/*
 * Marker component: the section reset skips colliders that sit under an object carrying it.
 */
using UnityEngine;

public class AlienSecretGravityPuzzle_SectionIgnoreReset : MonoBehaviour
{
}
