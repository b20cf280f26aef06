/*
 * Only the server moves the lift. ServerGoToFloor checks the request and starts the ServerMoving
 * coroutine, which steps the platform each physics step and then broadcasts the RPCs whose
 * handlers set bMoving and currentFloorNum. Because only those handlers change the two fields,
 * currentFloorNum stays the floor the lift left until it arrives. A new request during a move
 * stops the running coroutine and starts another from wherever the platform is.
 */
using System;
using System.Collections;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A lift between floors: floor N is floors[N]. The server moves the platform to a floor at speed
/// metres a second; every peer hears when it starts and stops moving and which floor it reached.
/// </summary>
public class Elevator : HawkNetworkBehaviour
{
    [SerializeField]
    private Rigidbody platform;

    [SerializeField]
    private Transform[] floors;

    [SerializeField]
    private float speed = 2f;

    [SerializeField]
    private int startFloor;

    public event Action<bool> onMovingChanged;
    public event Action<int> onReachedFloor;

    private byte RPC_CLIENT_SET_MOVING;
    private byte RPC_CLIENT_REACHED_FLOOR;

    private int currentFloorNum;
    private bool bMoving;
    private Coroutine movingCoroutine;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_MOVING = networkObject.RegisterRPC(ClientSetMoving, RPCValidateMask.Server);
        RPC_CLIENT_REACHED_FLOOR = networkObject.RegisterRPC(ClientReachedFloor, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        currentFloorNum = startFloor;
        // If startFloor is out of range, the platform stays where it is, although currentFloorNum
        // still takes startFloor.
        if (platform && floors != null && startFloor >= 0 && startFloor < floors.Length)
        {
            // Both the body and its transform are set, so the platform stands at the floor at once
            // rather than after the next physics step.
            platform.position = floors[startFloor].position;
            platform.transform.position = floors[startFloor].position;
        }
    }

    public int GetCurrentFloorNum()
    {
        return currentFloorNum;
    }

    /// <summary>
    /// Server only; a floor it is at, or that does not exist, is ignored.
    /// </summary>
    public void ServerGoToFloor(int floorNum)
    {
        if (networkObject == null || !networkObject.IsServer() || !platform || floors == null)
            return;

        // While the lift is moving, currentFloorNum is still the floor it left, so a request for
        // that floor passes and turns the lift back. For example, while going from 0 to 2, a call
        // for floor 0 is accepted.
        if (floorNum < 0 || floorNum >= floors.Length || (!bMoving && floorNum == currentFloorNum))
            return;

        if (movingCoroutine != null)
            StopCoroutine(movingCoroutine);
        movingCoroutine = StartCoroutine(ServerMoving(floorNum));
    }

    private IEnumerator ServerMoving(int floorNum)
    {
        if (!bMoving)
            networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, true);

        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
        Vector3 target = floors[floorNum].position;
        // MoveTowards lands exactly on the target once it is within one step, so the loop ends.
        // For example, speed 2 with fixedDeltaTime 0.02 moves 0.04 m a step, so 3 m takes 75
        // steps.
        while (platform.position != target)
        {
            platform.MovePosition(Vector3.MoveTowards(platform.position, target, speed * Time.fixedDeltaTime));
            yield return waitForFixedUpdate;
        }

        movingCoroutine = null;
        // This is sent before the stop, so listeners to onMovingChanged(false) already see the new
        // floor.
        networkObject.SendRPC(RPC_CLIENT_REACHED_FLOOR, RPCRecievers.All, floorNum);
        networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, false);
    }

    private void ClientSetMoving(HawkNetReader reader, HawkRPCInfo info)
    {
        bMoving = reader.ReadBoolean();
        onMovingChanged?.Invoke(bMoving);
    }

    private void ClientReachedFloor(HawkNetReader reader, HawkRPCInfo info)
    {
        currentFloorNum = reader.ReadInt32();
        onReachedFloor?.Invoke(currentFloorNum);
    }
}
