/// <summary>
/// An object in a scene chunk that says whether the chunk's object processing may take it.
/// </summary>
public interface IProcessSceneChunkObjects
{
    bool IsProcessSceneChunkObjectAllowed();
}
