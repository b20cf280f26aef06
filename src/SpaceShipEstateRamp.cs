/*
 * Plays a ramp's open and close animations from the server. Each call cancels any pending request,
 * and the new coroutine waits for the current clip to finish before cross-fading, so a request
 * never cuts off a playing clip.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;

public class SpaceShipEstateRamp : HawkNetworkSubBehaviour
{
    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip openClip;

    [SerializeField]
    private AnimationClip closeClip;

    private Coroutine openCloseRampCoroutine;

    /// <summary>
    /// Last commanded state; it starts false, so the ramp is taken as open and a first open request
    /// does nothing.
    /// </summary>
    private bool bClosed = false;

    public void ServerOpenRamp()
    {
        if (networkObject == null || networkObject.IsServer() == false)
            return;
        if (openCloseRampCoroutine != null)
        {
            StopCoroutine(openCloseRampCoroutine);
            openCloseRampCoroutine = null;
        }
        openCloseRampCoroutine = StartCoroutine(openRamp());
    }

    public void ServerCloseRamp()
    {
        if (networkObject == null || networkObject.IsServer() == false)
            return;
        if (openCloseRampCoroutine != null)
        {
            StopCoroutine(openCloseRampCoroutine);
            openCloseRampCoroutine = null;
        }
        openCloseRampCoroutine = StartCoroutine(closeRamp()); 
    }

    private IEnumerator openRamp()
    {
        if (animation && openClip)
        {
            // Waits until the playing clip ends, e.g. an open right after a close runs once the
            // close clip finishes.
            while (animation.isPlaying)
            {
                yield return null;
            }

            // Skips the clip if the ramp is already open, so repeated requests do not replay it.
            if (bClosed)
            {
                animation.CrossFade(openClip.name);
                bClosed = false;
            }
        }
        yield break;
    }

    private IEnumerator closeRamp()
    {
        if (animation && closeClip)
        {
            while (animation.isPlaying)
            {
                yield return null;
            }

            if (bClosed == false)
            {
                animation.CrossFade(closeClip.name);
                bClosed = true;
            }
        }
        yield break;
    }
}
