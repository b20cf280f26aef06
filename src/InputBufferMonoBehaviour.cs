using HawkNetworking;
using UnityEngine;

/// <summary>
/// Carries one player's input to the server. The owner samples it every frame in HandleInput and
/// enqueues it; it goes to the server as bytes and the server keeps the latest. Input that stops
/// arriving turns the controls off, and the latest input is then read back reset.
/// </summary>
public abstract class InputBufferMonoBehaviour<T> : HawkNetworkSubBehaviour where T : struct, IInput
{
    /// <summary>
    /// Input older than this no longer counts as the player's: the sender has stopped.
    /// </summary>
    private const float InputTimeout = 0.25f;

    private byte RPC_SERVER_INPUT;

    private T latestInput;
    private float timeSinceLastInput = float.NegativeInfinity;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_INPUT = networkObject.RegisterRPC(ServerReceiveInput);
    }

    private void Update()
    {
        if (networkObject != null)
        {
            HandleInput();
        }
    }

    /// <summary>
    /// Runs every frame: a subclass samples its player's input here and calls EnqueueInput.
    /// </summary>
    protected virtual void HandleInput()
    {
    }

    protected void EnqueueInput(T input)
    {
        if (networkObject == null)
        {
            return;
        }

        HawkNetWriter writer = new HawkNetWriter();
        input.Serialize(writer);
        networkObject.SendRPC(RPC_SERVER_INPUT, RPCRecievers.Server, writer.ToArray());
    }

    private void ServerReceiveInput(HawkNetReader reader, HawkRPCInfo info)
    {
        // Only the owner of the object speaks for it.
        if (info.sender != networkObject.GetOwner())
        {
            return;
        }

        T input = latestInput;
        input.Deserialize(new HawkNetReader(reader.ReadBytesAndSize()));
        latestInput = input;
        timeSinceLastInput = Time.time;
    }

    public bool IsControlsEnabled()
    {
        return enabled && Time.time - timeSinceLastInput <= InputTimeout;
    }

    public T GetLatestInput()
    {
        if (IsControlsEnabled())
        {
            return latestInput;
        }

        T input = latestInput;
        input.ResetInput();
        return input;
    }
}
