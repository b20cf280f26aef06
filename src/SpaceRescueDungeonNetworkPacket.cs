/*
 * Carries a dungeon layout as a seed plus parallel lists. Serialize writes the seed, then the room
 * count with each room's id and depth interleaved, then each of the three door lists as a count
 * followed by its items. Deserialize reads back in exactly that order and clears every list first,
 * so one instance can be filled again. No separate depth count is written; the depth list is taken
 * to match the room id list.
 */
using System.Collections.Generic;
using HawkNetworking;

class SpaceRescueDungeonNetworkPacket : IHawkMessage
{
    /// <summary>
    /// Index i here lines up with index i in roomDepths.
    /// </summary>
    public List<uint> roomNetworkids = new List<uint>();
    public int seed;
    public List<byte> roomDepths = new List<byte>();
    /// <summary>
    /// One entry per door across all rooms, in room order and then door order.
    /// </summary>
    public List<bool> connectedRoomsDataExists = new List<bool>();
    /// <summary>
    /// One entry only for each door whose flag above is true.
    /// </summary>
    public List<byte> connectedRoomsDataIndex = new List<byte>();
    /// <summary>
    /// Same length and order as connectedRoomsDataExists.
    /// </summary>
    public List<bool> parentRoomsData = new List<bool>();
    public void Deserialize(HawkNetReader reader)
    {
        seed = reader.ReadInt32();
        
        roomNetworkids.Clear();
        roomDepths.Clear();
        // This one count sizes both roomNetworkids and roomDepths.
        int numRooms = reader.ReadInt32();
        roomNetworkids.Capacity = numRooms;
        for (int i = 0; i < numRooms; i++)
        {
            roomNetworkids.Add(reader.ReadUInt32());
            roomDepths.Add(reader.ReadByte());
        }
        
        connectedRoomsDataExists.Clear();
        numRooms = reader.ReadInt32();
        connectedRoomsDataExists.Capacity = numRooms;
        for (int i = 0; i < numRooms; i++)
        {
            connectedRoomsDataExists.Add(reader.ReadBoolean());
        }
        
        connectedRoomsDataIndex.Clear();
        numRooms = reader.ReadInt32();
        connectedRoomsDataIndex.Capacity = numRooms;
        for (int i = 0; i < numRooms; i++)
        {
            connectedRoomsDataIndex.Add(reader.ReadByte());
        }
        
        parentRoomsData.Clear();
        numRooms = reader.ReadInt32();
        parentRoomsData.Capacity = numRooms;
        for (int i = 0; i < numRooms; i++)
        {
            parentRoomsData.Add(reader.ReadBoolean());
        }
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(seed);

        writer.Write(roomNetworkids.Count);
        for (int i = 0; i < roomNetworkids.Count; i++)
        {
            writer.Write(roomNetworkids[i]);
            // Indexed by the room id loop, so roomDepths needs at least as many entries as
            // roomNetworkids.
            writer.Write(roomDepths[i]);
        }
        
        writer.Write(connectedRoomsDataExists.Count);
        for (int i = 0; i < connectedRoomsDataExists.Count; i++)
        {
            writer.Write(connectedRoomsDataExists[i]);
        }
        
        writer.Write(connectedRoomsDataIndex.Count);
        for (int i = 0; i < connectedRoomsDataIndex.Count; i++)
        {
            writer.Write(connectedRoomsDataIndex[i]);
        }
        
        writer.Write(parentRoomsData.Count);
        for (int i = 0; i < parentRoomsData.Count; i++)
        {
            writer.Write(parentRoomsData[i]);
        }
    }
}
