/*
 * Makes a grabbable bobblehead right itself whenever no hand holds it. A count of grabbing hands
 * stops the righting coroutine on the first grab and restarts it once the count falls to zero.
 */
using System.Collections;
using UnityEngine;
using ModWobblyLife;

public class SpaceBobblehead : MonoBehaviour, IGrabInteract, IModGrabbable
{
    /// <summary>
    /// Number of hands holding the object; each grab adds one and each release removes one.
    /// </summary>
    private int grabRefCount;

    private Coroutine fixedUpdateCoroutine;

    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        grabRefCount++;
        // Only the first hand needs to stop the coroutine; later grabs find it already stopped.
        if (grabRefCount == 1 && fixedUpdateCoroutine != null)
        {
            StopCoroutine(fixedUpdateCoroutine);
            fixedUpdateCoroutine = null;
        }
    }

    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        grabRefCount--;
        // Righting restarts only once the last hand lets go. StartCoroutine cannot run
        // on an inactive object.
        if (grabRefCount <= 0 && fixedUpdateCoroutine == null && base.gameObject.activeInHierarchy)
        {
            fixedUpdateCoroutine = StartCoroutine(FixedUpdatePhysics());
        }
    }

    private IEnumerator FixedUpdatePhysics()
    {
        WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        while (true)
        {
            yield return fixedUpdate;
            // The target keeps the current yaw and zeroes pitch and roll, so the bobblehead stands
            // up without spinning round.
            Quaternion uprightRotation = Quaternion.Euler(new Vector3(0f, base.transform.eulerAngles.y, 0f));
            Vector3 torque = HawkMathUtils.ComputeTorque(rigidbody, uprightRotation, 5.65f, 0.1f);
            rigidbody.AddTorque(torque);
        }
    }

    public bool IsGrabbable()
    {
        return true;
    }
}
