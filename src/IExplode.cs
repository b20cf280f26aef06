/// <summary>
/// Something that reacts to an explosion.
/// </summary>
public interface IExplode
{
    void Explode(ExplodeData data);
}
