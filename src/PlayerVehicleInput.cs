using Rewired;

/// <summary>
/// The input of a player vehicle: only its driver's machine samples it, from the driver's Rewired
/// player.
/// </summary>
public abstract class PlayerVehicleInput<T> : InputBufferMonoBehaviour<T> where T : struct, IInput
{
    private PlayerVehicle playerVehicle;

    protected override void HandleInput()
    {
        if (!playerVehicle)
        {
            playerVehicle = GetComponentInParent<PlayerVehicle>();
        }

        PlayerController driver = playerVehicle ? playerVehicle.GetDriverPlayerController() : null;
        if (!driver || !driver.IsLocal())
        {
            return;
        }

        PlayerControllerInputManager inputManager = driver.GetPlayerControllerInputManager();
        Player player = inputManager ? inputManager.GetRewiredPlayer() : null;
        if (player != null)
        {
            EnqueueInput(ReadInput(player));
        }
    }

    protected abstract T ReadInput(Player player);
}
