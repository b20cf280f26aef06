/*
 * Hides a worm head with a vanish effect when it is equipped and applies the mission variable
 * setters. After showAfterSeconds, the head comes back with the same effect.
 */
using System.Collections;
using UnityEngine;

public class SpaceHermitMissionWormHead : MonoBehaviour
{
    [SerializeField]
    private BaseParticleInstance vanishInstance;

    [SerializeField]
    private GameObject head;

    [SerializeField]
    private MissionCommonVarSetter[] varSetters;

    [SerializeField]
    private float showAfterSeconds = 10.0f;

    private Coroutine reappearCoroutine;

    public void WormHeadEquipped()
    {
        // Ignored while the head is hidden and the reappear timer is still running.
        if (reappearCoroutine != null) return;
        vanishInstance.PopPlayPush();
        if (head) head.SetActive(false);
        if (varSetters != null)
        {
            foreach (MissionCommonVarSetter setter in varSetters)
            {
                setter.Apply(true);
            }
        }
        reappearCoroutine = StartCoroutine(ReappearCoroutine());
    }

    private IEnumerator ReappearCoroutine()
    {
        yield return new WaitForSeconds(showAfterSeconds);
        vanishInstance.PopPlayPush();
        if (head) head.SetActive(true);
        reappearCoroutine = null;
    }
}
