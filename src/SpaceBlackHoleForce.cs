/*
 * Pulls rigidbodies inside a trigger toward this object on each physics step, bending the pull
 * into a spiral and turning each body toward its pull. The first body to enter starts a single
 * coroutine. That coroutine loops while the list it got from the trigger is non-empty, then clears
 * its handle. Exits need no handling here.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

internal class SpaceBlackHoleForce : HawkNetworkSubBehaviour
{
    [SerializeField]
    private RigidbodyTriggerEvent forceTrigger;

    [SerializeField]
    private float distanceForForcePull;

    [SerializeField]
    private float force = 30f;

    /// <summary>
    /// Non-null while the force coroutine runs, so later entries do not start a second one.
    /// </summary>
    private Coroutine simulateForcesCoroutine;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        forceTrigger.onTriggerEnter.AddListener(OnRigidbodyEnter);
        forceTrigger.onTriggerExit.AddListener(OnRigidbodyExit);
    }

    private void OnDisable()
    {
        // Clearing the handle lets the next entering body start a fresh coroutine after the
        // component is enabled again.
        simulateForcesCoroutine = null;
    }

    private IEnumerator SimulateForces()
    {
        List<Rigidbody> rigidbodies = forceTrigger.GetRigidbodies();
        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
        while (rigidbodies.Count > 0)
        {
            yield return fixedUpdate;
            Vector3 position = base.transform.position;
            Quaternion bend = Quaternion.AngleAxis(30f, Vector3.up);
            foreach (Rigidbody body in rigidbodies)
            {
                Vector3 offset = body.position - position;
                float magnitude = offset.magnitude;
                if (magnitude < distanceForForcePull)
                {
                    Vector3 direction = offset.normalized;
                    // t is the distance as a fraction of the pull radius, floored at 0.2. For
                    // example, radius 10 and distance 5 give t 0.5, which blends the straight
                    // direction and the direction rotated 30 degrees about world up half and half.
                    // Bodies near the centre get a straighter pull.
                    float t = magnitude / distanceForForcePull;
                    if (t < 0.2f)
                    {
                        t = 0.2f;
                    }

                    Vector3 pull = Vector3.Lerp(direction, bend * direction, t);
                    // The offset points outward, so it is negated to pull toward the centre.
                    pull = -pull;
                    // Acceleration ignores mass, so every body gains the same speed each physics
                    // step.
                    body.AddForce(pull * force, ForceMode.Acceleration);
                    Quaternion rotation = Quaternion.FromToRotation(body.transform.right, pull);
                    // Torque steers each body's right axis toward the pull direction.
                    body.AddTorque(HawkMathUtils.ComputeTorque(body, rotation, 0.5f, 0.5f));
                }
            }
        }

        simulateForcesCoroutine = null;
    }

    private void OnRigidbodyEnter(RigidbodyTriggerEvent triggerEvent, Rigidbody rigidbody)
    {
        if (simulateForcesCoroutine == null)
        {
            simulateForcesCoroutine = StartCoroutine(SimulateForces());
        }
    }

    private void OnRigidbodyExit(RigidbodyTriggerEvent triggerEvent, Rigidbody rigidbody)
    {
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.gray;
        // Draws the pull radius in the editor.
        Gizmos.DrawWireSphere(base.transform.position, distanceForForcePull);
    }
}
