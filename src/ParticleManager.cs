using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools effects by prefab. Pop hands out an idle instance (or a new one), Push takes it back, and
/// PopPlayPush plays one at a place and takes it back once it has finished.
/// </summary>
public class ParticleManager : UnitySingleton<ParticleManager>
{
    private readonly Dictionary<BaseParticle, Stack<BaseParticle>> pools = new Dictionary<BaseParticle, Stack<BaseParticle>>();

    public BaseParticle Pop(BaseParticle prefab)
    {
        if (!prefab)
        {
            return null;
        }

        if (pools.TryGetValue(prefab, out Stack<BaseParticle> pool))
        {
            while (pool.Count > 0)
            {
                BaseParticle pooled = pool.Pop();
                if (pooled)
                {
                    pooled.transform.SetParent(null, false);
                    pooled.transform.localScale = prefab.transform.localScale;
                    pooled.gameObject.SetActive(true);
                    return pooled;
                }
            }
        }

        BaseParticle instance = Instantiate(prefab);
        instance.gameObject.SetActive(true);
        return instance;
    }

    /// <summary>
    /// Stops the instance and keeps it, hidden, for the next Pop of the same prefab.
    /// </summary>
    public void Push(BaseParticle prefab, BaseParticle instance)
    {
        if (!instance)
        {
            return;
        }

        if (!prefab)
        {
            Destroy(instance.gameObject);
            return;
        }

        instance.Stop();
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(transform, false);

        if (!pools.TryGetValue(prefab, out Stack<BaseParticle> pool))
        {
            pool = new Stack<BaseParticle>();
            pools.Add(prefab, pool);
        }

        pool.Push(instance);
    }

    public void PopPlayPush(BaseParticle prefab, Vector3 position, Quaternion rotation)
    {
        PopPlayPush(prefab, position, rotation, 1f, SoundRoom.Default);
    }

    /// <summary>
    /// Plays the effect at the pose, scaled from the prefab's size. The sound room only picks the
    /// room's acoustics in the game; sounds here are state only.
    /// </summary>
    public void PopPlayPush(BaseParticle prefab, Vector3 position, Quaternion rotation, float scale, SoundRoom soundRoom)
    {
        BaseParticle instance = Pop(prefab);
        if (!instance)
        {
            return;
        }

        instance.transform.SetPositionAndRotation(position, rotation);
        instance.transform.localScale = prefab.transform.localScale * scale;
        instance.Play();
        StartCoroutine(PushWhenFinished(prefab, instance));
    }

    private IEnumerator PushWhenFinished(BaseParticle prefab, BaseParticle instance)
    {
        do
        {
            yield return null;
        }
        while (instance && instance.IsPlaying());

        Push(prefab, instance);
    }
}
