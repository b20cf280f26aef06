using UnityEngine;

/// <summary>
/// The damage a player vehicle has taken. The server can reset it to new.
/// </summary>
public class PlayerVehicleDestructable : MonoBehaviour
{
    [SerializeField]
    private float maxHealth = 100f;

    private float health;

    private void Awake()
    {
        health = maxHealth;
    }

    public void ServerResetVehicle()
    {
        PlayerVehicle playerVehicle = GetComponent<PlayerVehicle>();
        if (playerVehicle && playerVehicle.networkObject != null && playerVehicle.networkObject.IsServer())
        {
            health = maxHealth;
        }
    }
}
