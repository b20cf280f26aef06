using UnityEngine;

/// <summary>
/// How a pet moves: whether it is following its player.
/// </summary>
public class PetMovement : MonoBehaviour
{
    [SerializeField]
    private bool bFollowing = true;

    public bool IsPetFollowing()
    {
        return bFollowing;
    }
}
