/*
 * Toggles a ship's thruster particle effects from the server: ServerSetThrustersOn sends a bool
 * through the registered RPC to all receivers, and each receiver's ClientSetThrustersOn plays or
 * stops every configured particle. RegisterRPCs must run first so the RPC id is set before any
 * send.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceMechanicJobShipThrusters : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_SET_THRUSTERS_ON;

    [SerializeField]
    private BaseParticle[] thrustersFXInstances = null;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        // The returned id is stored so ServerSetThrustersOn can address this handler.
        RPC_CLIENT_SET_THRUSTERS_ON = networkObject.RegisterRPC(ClientSetThrustersOn, RPCValidateMask.Server);
    }

    /// <summary>
    /// Calls made off the server, or before a network object exists, are silently dropped.
    /// </summary>
    public void ServerSetThrustersOn(bool bOn)
    {
        // If no network
        if (networkObject == null || !networkObject.IsServer())
            // Ignore
            return;

        // Send the RPC 
        networkObject.SendRPC(RPC_CLIENT_SET_THRUSTERS_ON, RPCRecievers.All, bOn);
    }

    /// <summary>
    /// If the particle array is null, the effects are skipped and nothing else happens.
    /// </summary>
    private void ClientSetThrustersOn(HawkNetReader reader, HawkRPCInfo info)
    {
        // Read the bool
        bool bOn = reader.ReadBoolean();

        // If there's particle
        if (thrustersFXInstances != null)
        {
            // If we should turn on
            if (bOn)
            {
                // For each instance
                foreach (var instance in thrustersFXInstances)
                {
                    // Play it
                    instance.Play();
                }
            }
            else
            {
                // For each instance
                foreach (var instance in thrustersFXInstances)
                {
                    // Stop it
                    instance.Stop();
                }
            }
        }
    }
}
