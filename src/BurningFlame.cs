using System;
using HawkNetworking;

/// <summary>
/// A networked fire. The server puts it out once: listeners hear onTakenOut, then the flame is
/// removed on every peer.
/// </summary>
public class BurningFlame : HawkNetworkBehaviour
{
    public event Action<BurningFlame> onTakenOut;

    private bool bTakenOut;

    public void ServerTakeOut()
    {
        if (bTakenOut || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        bTakenOut = true;
        onTakenOut?.Invoke(this);
        networkObject.Destroy();
    }
}
