/*
 * A network message carrying two flags, whether on the job and whether on the left; Deserialize
 * reads them in the same order Serialize writes them.
 */
using HawkNetworking;

struct SpaceDinerHibachiAnimation : IHawkMessage
{
    public bool bIsOnJob;
    public bool bIsOnLeft;

    public void Deserialize(HawkNetReader reader)
    {
        bIsOnJob = reader.ReadBoolean();
        bIsOnLeft = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(bIsOnJob);
        writer.Write(bIsOnLeft);
    }
}
