/*
 * Holds one tick of cannon input: two camera values and a fire flag. Serialize and Deserialize
 * must keep the same order (cameraX, cameraY, bFire). ResetInput clears only the fire flag, so
 * camera values carry over.
 */
using HawkNetworking;

internal struct SpacePortCannonInputData : IInput, IHawkMessage
{
    public float cameraX;
    public float cameraY;

    public bool bFire;

    public void ResetInput()
    {
        bFire = false;
    }

    public void Deserialize(HawkNetReader reader)
    {
        cameraX = reader.ReadSingle();
        cameraY = reader.ReadSingle();

        bFire = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(cameraX);
        writer.Write(cameraY);

        writer.Write(bFire);
    }
}
