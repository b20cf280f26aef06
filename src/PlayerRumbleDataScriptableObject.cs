using Rewired;
using UnityEngine;

/// <summary>
/// A controller rumble: the level of each motor and how long it lasts. PlayOneShot runs it on a
/// local player's controller.
/// </summary>
[CreateAssetMenu(menuName = "Player/Rumble Data")]
public class PlayerRumbleDataScriptableObject : ScriptableObject
{
    [SerializeField]
    [Range(0f, 1f)]
    private float leftMotor = 0.5f;

    [SerializeField]
    [Range(0f, 1f)]
    private float rightMotor = 0.5f;

    [SerializeField]
    private float duration = 0.3f;

    public void PlayOneShot(PlayerController playerController)
    {
        if (!playerController || !playerController.IsLocal())
        {
            return;
        }

        PlayerControllerInputManager inputManager = playerController.GetPlayerControllerInputManager();
        Player player = inputManager ? inputManager.GetRewiredPlayer() : null;
        if (player != null)
        {
            player.SetVibration(0, leftMotor, duration);
            player.SetVibration(1, rightMotor, duration);
        }
    }
}
