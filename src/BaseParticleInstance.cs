using UnityEngine;

/// <summary>
/// An effect placed in the world by reference: playing it takes one from the ParticleManager's pool
/// at this transform, which goes back to the pool when it has finished.
/// </summary>
public class BaseParticleInstance : MonoBehaviour
{
    [SerializeField]
    private BaseParticle particlePrefab;

    public void PopPlayPush(SoundRoom soundRoom = SoundRoom.Default)
    {
        if (particlePrefab)
        {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(particlePrefab, transform.position, transform.rotation, 1f, soundRoom);
        }
    }
}
