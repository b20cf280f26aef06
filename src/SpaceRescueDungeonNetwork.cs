/*
 * Replicates a generated dungeon layout from server to clients. The server flattens its spawned
 * rooms into a SpaceRescueDungeonNetworkPacket: per room a network id and depth, and per door a
 * connected flag, a room index for connected doors only, and a parent flag. The client waits until
 * every listed room object exists locally, then walks rooms and doors in the same order to rebuild
 * the links. It then runs interior generation with the server's seed. Both sides depend on
 * GetDungeonDoors returning doors in the same order for a given room.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

class SpaceRescueDungeonNetwork : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_SYNC;
    private Coroutine waitTillAllRoomsCoroutine;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        // Keeps the id that ServerSendRooms needs to target ClientSync.
        RPC_CLIENT_SYNC = networkObject.RegisterRPC(ClientSync, RPCValidateMask.Server);
    }

    internal void ServerSendRooms(List<ISpaceRescueDungeonRoom> spawnedRooms, int seed)
    {
        // A call on a client, or before the network object exists, sends nothing.
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }
        
        SpaceRescueDungeonNetworkPacket packet = new SpaceRescueDungeonNetworkPacket();
        packet.seed = seed;
        foreach (ISpaceRescueDungeonRoom room in spawnedRooms)
        {
            // The bool test is Unity's object check, so rooms that have been destroyed are skipped
            // along with rooms of other types.
            if (room is SpaceRescueDungeonRoom mRoom && mRoom)
            {
                packet.roomNetworkids.Add(mRoom.networkObject.GetNetworkID());
                // Depth is narrowed to a byte, so only values 0 to 255 arrive intact.
                packet.roomDepths.Add((byte)mRoom.GetDepth());

                // Room packing info
                foreach (ISpaceRescueDungeonDoor roomDungeonDoor in room.GetDungeonDoors())
                {
                    // Every door adds one flag here and one parent flag, but only connected doors
                    // add an index, so the index list is shorter. Example: three doors with only
                    // the second linked to spawnedRooms[4] give flags [false, true, false] and
                    // indices [4].
                    packet.connectedRoomsDataExists.Add(roomDungeonDoor.IsConnectedToARoom());
                    if (roomDungeonDoor.IsConnectedToARoom())
                    {
                        SpaceRescueDungeonRoom mConnectedRoom = (SpaceRescueDungeonRoom)roomDungeonDoor.GetConnectedRoom();
                        // The index refers to positions in spawnedRooms and is narrowed to a byte,
                        // so it holds only for lists under 256 rooms.
                        packet.connectedRoomsDataIndex.Add((byte)spawnedRooms.IndexOf(mConnectedRoom));
                    }

                    packet.parentRoomsData.Add(roomDungeonDoor.IsParent());
                }
            }
        }

        var payload = packet.SerializeNonAlloc();
        // Others leaves the server itself out; it already holds the layout.
        networkObject.SendRPC(RPC_CLIENT_SYNC, RPCRecievers.Others, payload);
    }
    
    void ClientSync(HawkNetReader reader, HawkRPCInfo info)
    {
        SpaceRescueDungeonNetworkPacket networkPacket = reader.ReadBytesAndSize().Deserialize<SpaceRescueDungeonNetworkPacket>();

        if (waitTillAllRoomsCoroutine != null)
        {
            // A newer packet cancels any setup still waiting on an earlier one, so only the latest
            // layout is applied.
            StopCoroutine(waitTillAllRoomsCoroutine);
            waitTillAllRoomsCoroutine = null;
        }
        waitTillAllRoomsCoroutine = StartCoroutine(WaitTillAllRoomsAreDownloadedCoroutine());

        IEnumerator WaitTillAllRoomsAreDownloadedCoroutine()
        {
            List<ISpaceRescueDungeonRoom> allRooms = new List<ISpaceRescueDungeonRoom>(networkPacket.roomNetworkids.Count);

            // Wait for rooms to download from network
            for (int i = 0 ; i < networkPacket.roomNetworkids.Count ; i++)
            {
                // Polls once per frame until this room's network object has arrived on this
                // client.
                while (!HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(networkPacket.roomNetworkids[i]))
                {
                    yield return null;
                }

                if (HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(networkPacket.roomNetworkids[i]) is ISpaceRescueDungeonRoom mRoom)
                {
                    if (mRoom is SpaceRescueDungeonRoom r && r)
                    {
                        // Rooms are parented under this object.
                        r.transform.parent = transform;
                    }

                    mRoom.SetDepth(networkPacket.roomDepths[i]);
                    allRooms.Add(mRoom);
                }
            }

            // Setup connected rooms data
            int connectedRoomsDataIndex = 0;
            // This counter moves once per door while the one above moves only on connected doors,
            // mirroring how the server filled the two lists.
            int connectedRoomsDataExistsIndex = 0;
            for (int i = 0; i < allRooms.Count; i++)
            {
                ISpaceRescueDungeonRoom room = allRooms[i];
                foreach (ISpaceRescueDungeonDoor roomDungeonDoor in room.GetDungeonDoors())
                {
                    if (networkPacket.connectedRoomsDataExists[connectedRoomsDataExistsIndex])
                    {
                        // The stored index is used against allRooms, so it resolves correctly only
                        // when allRooms keeps the server's room order.
                        roomDungeonDoor.SetConnectedRoom(allRooms[networkPacket.connectedRoomsDataIndex[connectedRoomsDataIndex]]);
                        connectedRoomsDataIndex++;
                    }
                    else
                    {
                        roomDungeonDoor.SetConnectedRoom(null);
                    }
                    
                    roomDungeonDoor.SetIsParent(networkPacket.parentRoomsData[connectedRoomsDataExistsIndex]);
                    connectedRoomsDataExistsIndex++;
                }
            }
            
            // Generate interior
            SpaceRescueDungeonGenerator spaceRescueDungeonGenerator = GetComponent<SpaceRescueDungeonGenerator>();
            if (spaceRescueDungeonGenerator)
            {
                spaceRescueDungeonGenerator.GenerateInterior(allRooms, networkPacket.seed);
                // Static batching runs only after the interior is generated.
                spaceRescueDungeonGenerator.StaticBatch();
            }
        }
    }
}
