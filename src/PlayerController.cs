using HawkNetworking;
using UnityEngine;

/// <summary>
/// One player's controller: assigned to the GameInstance when it starts on the network.
/// </summary>
public class PlayerController : HawkNetworkBehaviour
{
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        UnitySingleton<GameInstance>.Instance.AssignPlayerController(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GameInstance.InstanceExists)
            UnitySingleton<GameInstance>.Instance.UnassignPlayerController(this);
    }

    public bool IsLocal()
    {
        return networkObject != null && networkObject.IsOwner();
    }
}
