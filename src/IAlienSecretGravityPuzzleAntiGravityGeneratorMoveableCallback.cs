/*
 * Callback contract for objects notified when an anti-gravity generator attaches or detaches, plus
 * a validity check.
 */
using UnityEngine;

interface IAlienSecretGravityPuzzleAntiGravityGeneratorMoveableCallback
{
    void OnGravityGeneratorAttached(AlienSecretGravityPuzzleAntiGravityGeneratorMoveable gravityGenerator);
    void OnGravityGeneratorUnattached(AlienSecretGravityPuzzleAntiGravityGeneratorMoveable gravityGenerator);
    bool IsValid();
}
