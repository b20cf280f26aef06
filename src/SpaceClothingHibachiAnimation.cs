/*
 * Receives the throw animation event on the animated object and forwards it to the linked hibachi,
 * if one is assigned.
 */
using UnityEngine;

internal class SpaceClothingHibachiAnimation : MonoBehaviour
{
    [SerializeField]
    private SpaceClothingHibachi hibachi;

    internal void AnimationEventThrow()
    {
        if (hibachi)
        {
            hibachi.AnimationEventThrow();
        }
    }
}
