/// <summary>
/// An explosion effect: a BaseParticle that is played once and then destroys itself.
/// </summary>
public class ExplosionParticle : BaseParticle
{
}
