using System.Collections;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A banana peel on the floor. The server can shrink it away over shrinkSeconds and then destroy it
/// on the network.
/// </summary>
public class BananaPeel : HawkNetworkBehaviour
{
    [SerializeField]
    private float shrinkSeconds = 1f;

    private Coroutine shrinkCoroutine;

    public void ServerShrinkAndDestroy()
    {
        if (networkObject == null || !networkObject.IsServer() || shrinkCoroutine != null)
        {
            return;
        }

        shrinkCoroutine = StartCoroutine(ShrinkAndDestroy());
    }

    private IEnumerator ShrinkAndDestroy()
    {
        Vector3 startScale = transform.localScale;
        for (float time = 0f; time < shrinkSeconds; time += Time.deltaTime)
        {
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, time / shrinkSeconds);
            yield return null;
        }

        transform.localScale = Vector3.zero;
        networkObject.Destroy();
    }
}
