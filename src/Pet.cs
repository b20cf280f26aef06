using UnityEngine;

/// <summary>
/// A player's pet.
/// </summary>
public class Pet : MonoBehaviour
{
    public PetMovement GetPetMovement()
    {
        return GetComponent<PetMovement>();
    }
}
