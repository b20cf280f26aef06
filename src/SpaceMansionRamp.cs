/*
 * Runs a server-side ramp that opens while the house is unlocked and at least one player stands in
 * its area, and closes when it is locked or the last player leaves. The trigger's enter/exit
 * events and the lock callbacks all funnel into ServerOpen and ServerClose, which share the bOpen
 * flag so repeated calls do nothing. Each state change plays the matching clip and restarts a
 * coroutine that drags the physical ramp along with the animated target.
 */
using HawkNetworking;
using System.Collections;
using UnityEngine;

public class SpaceMansionRamp : BuyableHouseLock
{
    [SerializeField]
    WobblyPlayerCharacterTrigger rampOpenArea;
    [SerializeField]
    Transform rampAnimationTarget;
    [SerializeField]
    Rigidbody rampRigidbody;
    [SerializeField]
    Animation animation;
    [SerializeField]
    AnimationClip openClip;
    [SerializeField]
    AnimationClip closeClip;

    Coroutine updatePhysicsRampCoroutine;
    bool bOpen;

    void OnEnable()
    {
        rampOpenArea.onServerFirstPlayerEnter += OnServerFirstPlayerEnter;
        rampOpenArea.onServerLastPlayerExit += OnServerLastPlayerExit;
    }
    void OnDisable()
    {
        rampOpenArea.onServerFirstPlayerEnter -= OnServerFirstPlayerEnter;
        rampOpenArea.onServerLastPlayerExit -= OnServerLastPlayerExit;
    }
    protected override void OnUnlock()
    {
        base.OnUnlock();

        ServerOpen();
    }
    protected override void OnLock()
    {
        base.OnLock();

        ServerClose();
    }
    /// <summary>
    /// Opens only when every guard passes: server, not yet open, unlocked, and, if an area is
    /// assigned, at least one player inside it. So unlocking with nobody present leaves the ramp
    /// shut until someone enters.
    /// </summary>
    void ServerOpen()
    {
        if (!HawkNetworkManager.DefaultInstance.IsServer())
            return;

        if (bOpen)
            return;

        if (IsLocked())
            return;

        if (rampOpenArea && rampOpenArea.GetOverlappingPlayers().Count == 0)
            return;

        bOpen = true;

        if (animation && openClip)
            animation.Play(openClip.name);

        // Stops any running follow coroutine first, so only one coroutine moves the rigidbody at a
        // time.
        if (updatePhysicsRampCoroutine != null)
            StopCoroutine(updatePhysicsRampCoroutine);
        updatePhysicsRampCoroutine = StartCoroutine(UpdatePhysicsRamp());
    }
    void ServerClose()
    {
        if (!HawkNetworkManager.DefaultInstance.IsServer())
            return;

        if (!bOpen)
            return;

        bOpen = false;

        if (animation && closeClip)
            animation.Play(closeClip.name);

        if (updatePhysicsRampCoroutine != null)
            StopCoroutine(updatePhysicsRampCoroutine);
        updatePhysicsRampCoroutine = StartCoroutine(UpdatePhysicsRamp());
    }

    void OnServerFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        ServerOpen();
    }
    void OnServerLastPlayerExit(PlayerCharacter playerCharacter)
    {
        ServerClose();
    }

    IEnumerator UpdatePhysicsRamp()
    {
        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

        // Waits one frame so the clip just passed to Play reports isPlaying before the loop tests
        // it.
        yield return null;

        while (animation.isPlaying)
        {
            // Moves the rigidbody on fixed steps with MovePosition/MoveRotation, so the ramp
            // pushes bodies resting on it instead of teleporting through them.
            yield return fixedUpdate;

            rampRigidbody.MovePosition(rampAnimationTarget.position);
            rampRigidbody.MoveRotation(rampAnimationTarget.rotation);
        }

        updatePhysicsRampCoroutine = null;
    }
}
