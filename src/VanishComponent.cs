using System.Collections;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// Makes objects vanish (shrink away, then go inactive or be destroyed) and reappear (come back
/// and grow to their size). The static calls add this component to the object to keep its size
/// and the running change; a newer call replaces a running one, but not one that destroys the
/// object as soon or sooner. A disabled component makes its object go and come at once, without the
/// animation. The animation runs on the NetworkCoroutine host, so it goes on while the object
/// itself is inactive.
/// </summary>
public class VanishComponent : MonoBehaviour
{
    [SerializeField]
    private float vanishSeconds = 0.5f;

    private Vector3 visibleScale;
    private bool bHasVisibleScale;
    private Coroutine routine;
    private bool bDestroying;
    private float destroyStartTime;

    /// <summary>
    /// Vanishes the object after destroySeconds, then destroys it. A destroy already under way that
    /// starts no later is kept.
    /// </summary>
    public static void VanishAndDestroy(GameObject gameObject, float destroySeconds = 0f)
    {
        VanishComponent running = gameObject ? gameObject.GetComponent<VanishComponent>() : null;
        if (gameObject && !(running && running.bDestroying && running.destroyStartTime <= Time.time + destroySeconds))
        {
            VanishComponent vanish = Begin(gameObject);
            vanish.bDestroying = true;
            vanish.destroyStartTime = Time.time + destroySeconds;
            vanish.routine = NetworkCoroutine.Instance.StartCoroutine(vanish.VanishRoutine(destroySeconds, true));
        }
    }

    /// <summary>
    /// In the game this is sent to every peer; this machine is the only one.
    /// </summary>
    public static void Vanish(GameObject gameObject)
    {
        VanishLocal(gameObject);
    }

    public static void VanishLocal(GameObject gameObject)
    {
        if (gameObject)
        {
            VanishComponent vanish = Begin(gameObject);
            vanish.routine = NetworkCoroutine.Instance.StartCoroutine(vanish.VanishRoutine(0f, false));
        }
    }

    /// <summary>
    /// In the game this is sent to every peer; this machine is the only one.
    /// </summary>
    public static void Reappear(GameObject gameObject)
    {
        ReappearLocal(gameObject);
    }

    public static void ReappearLocal(GameObject gameObject)
    {
        if (gameObject)
        {
            VanishComponent vanish = Begin(gameObject);
            vanish.routine = NetworkCoroutine.Instance.StartCoroutine(vanish.ReappearRoutine());
        }
    }

    /// <summary>
    /// Shows or hides the object at once.
    /// </summary>
    public static void SetVisible(GameObject gameObject, bool bVisible)
    {
        if (gameObject)
        {
            Begin(gameObject);
            gameObject.SetActive(bVisible);
        }
    }

    // Stops a running change and puts the object back at its full size.
    private static VanishComponent Begin(GameObject gameObject)
    {
        VanishComponent vanish = gameObject.GetComponent<VanishComponent>();
        if (!vanish)
        {
            vanish = gameObject.AddComponent<VanishComponent>();
        }

        if (vanish.routine != null)
        {
            NetworkCoroutine.Instance.StopCoroutine(vanish.routine);
            vanish.routine = null;
        }

        if (!vanish.bHasVisibleScale)
        {
            vanish.visibleScale = gameObject.transform.localScale;
            vanish.bHasVisibleScale = true;
        }

        gameObject.transform.localScale = vanish.visibleScale;
        return vanish;
    }

    private IEnumerator VanishRoutine(float delaySeconds, bool bDestroy)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        yield return Scale(1f, 0f);
        if (!this)
        {
            yield break;
        }

        routine = null;
        if (bDestroy)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
            transform.localScale = visibleScale;
        }
    }

    private IEnumerator ReappearRoutine()
    {
        gameObject.SetActive(true);
        yield return Scale(0f, 1f);
        if (this)
        {
            routine = null;
        }
    }

    // Grows or shrinks between the two fractions of the full size; at once when disabled.
    private IEnumerator Scale(float from, float to)
    {
        float seconds = enabled ? vanishSeconds : 0f;
        for (float time = 0f; time < seconds && this; time += Time.deltaTime)
        {
            transform.localScale = visibleScale * Mathf.Lerp(from, to, time / seconds);
            yield return null;
        }

        if (this)
        {
            transform.localScale = visibleScale * to;
        }
    }
}
