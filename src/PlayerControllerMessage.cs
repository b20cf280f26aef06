using HawkNetworking;

/// <summary>
/// A player controller named by its network id, as messages carry it; cast it back to the
/// controller (null once that is gone).
/// </summary>
public struct PlayerControllerMessage
{
    private uint networkId;

    public PlayerControllerMessage(PlayerController playerController)
    {
        networkId = playerController && playerController.networkObject != null ? playerController.networkObject.GetNetworkID() : 0;
    }

    public PlayerCharacter GetPlayerCharacter()
    {
        var playerController = (PlayerController)this;
        return playerController ? playerController.GetPlayerCharacter() : null;
    }

    public static explicit operator PlayerController(PlayerControllerMessage message)
    {
        return message.networkId != 0 ? HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(message.networkId) : null;
    }
}
