/*
 * Defines the network message for the ball puzzle hand effects, plus a holder for one player's
 * spawned hand effect objects. Serialize writes the two hand flags and then the player network ID,
 * and Deserialize must read them back in that same order. Destroy stops the particle before
 * destroying both objects.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

internal struct AlienTransporterBallPuzzleHandData : IHawkMessage
{
    public bool bLeftHandFX;
    public bool bRightHandFX;
    public uint playerNetworkid;

    public void Deserialize(HawkNetReader reader)
    {
        bLeftHandFX = reader.ReadBoolean();
        bRightHandFX = reader.ReadBoolean();
        playerNetworkid = reader.ReadUInt32();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(bLeftHandFX);
        writer.Write(bRightHandFX);
        writer.Write(playerNetworkid);
    }
}

internal class AlienTransporterBallPuzzleHandFX
{
    public BaseParticle handFXInstance;
    public LineRenderer ballLineRenderer;
    public Coroutine updateLineCoroutine;

    public void Destroy()
    {
        if (handFXInstance)
        {
            handFXInstance.Stop();
            Object.Destroy(handFXInstance.gameObject);
        }

        if (ballLineRenderer)
        {
            Object.Destroy(ballLineRenderer.gameObject);
        }
    }
}
