using HawkNetworking;
using UnityEngine;

/// <summary>
/// A vehicle's look as it travels between peers: one colour a paint slot. Kinds of vehicle with more
/// to customize write and read their own values after these.
/// </summary>
public class VehicleCustomizeDataBase
{
    public Color[] colors = new Color[0];

    /// <summary>
    /// The bytes of this look, for an RPC argument.
    /// </summary>
    public byte[] SerializeNonAlloc()
    {
        HawkNetWriter writer = new HawkNetWriter();
        Serialize(writer);
        return writer.ToArray();
    }

    /// <summary>
    /// Takes the look from bytes that SerializeNonAlloc wrote.
    /// </summary>
    public void Deserialize(byte[] bytes)
    {
        Deserialize(new HawkNetReader(bytes));
    }

    protected virtual void Serialize(HawkNetWriter writer)
    {
        writer.Write(colors.Length);
        foreach (Color color in colors)
        {
            writer.Write(color);
        }
    }

    protected virtual void Deserialize(HawkNetReader reader)
    {
        colors = new Color[reader.ReadInt32()];
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = reader.ReadColor();
        }
    }
}
