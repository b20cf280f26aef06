using System.Collections.Generic;
using HawkNetworking;

class SpaceMechanicJobShipMissingPartsData : IHawkMessage
{
    /// <summary>
    /// Reads in the same order Serialize writes: one count byte, then that many index bytes.
    /// </summary>
    public void Deserialize(HawkNetReader reader)
    {
        // Read the amount of parts
        byte amount = reader.ReadByte();

        // Clear the current parts
        partsIndex.Clear();

        // For every part
        for (int i = 0; i < amount; i++)
        {
            // Add it
            partsIndex.Add(reader.ReadByte());
        }
    }

    public void Serialize(HawkNetWriter writer)
    {
        // The count is sent as one byte, so at most 255 parts fit; 256 would wrap to 0 and send no
        // parts.
        byte amount = (byte)partsIndex.Count;
        writer.Write(amount);

        // For every part, serialize it
        for (int i = 0; i < amount; i++)
        {
            writer.Write(partsIndex[i]);
        }
    }

    public List<byte> partsIndex = new List<byte>();
}
