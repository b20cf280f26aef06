/*
 * Pins a food object to one or more keyed transforms with a ParentConstraint, and restores it when
 * the last key is removed. It can also shrink the visible food to zero scale over two seconds. The
 * order data decides whether the food child or the whole object moves. The pose captured on the
 * first attach is the one restored on the final detach. Keys are kept in a set so each key
 * attaches only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

[DisallowMultipleComponent]
public class SpaceDinerJobFood : HawkNetworking.HawkNetworkSubBehaviour
{
    [SerializeField] private Transform foodTransform;

    private Coroutine shrinkFoodCoroutine = null;

    private Vector3? orignalPosition = null;
    private Quaternion? orignalRotation = null;

    /// <summary>
    /// Keys of the currently attached sources; the set is created on first attach.
    /// </summary>
    private HashSet<string> attachedTransforms;
    private ParentConstraint constraint = null;

    internal void AttachFood(SpaceDinerJobNPCKeyTransform keyTransform , SpaceDinerJobOrderData orderData)
    {
        if(attachedTransforms == null)
        {
            attachedTransforms = new HashSet<string>();
        }

        // A duplicate key is rejected with an error, and the constraint is left unchanged.
        if (attachedTransforms.Contains(keyTransform.key))
        {
            Debug.LogError("This food is already attached to something, please deattach it first", gameObject.transform); ;
            return;
        }
        // ShouldHoldFood selects the food child; otherwise the whole object is constrained. Detach
        // must get the same answer so it restores the same transform.
        Transform attachedFoodTransform = orderData.ShouldHoldFood() ? foodTransform : this.transform;
        //save position and rotation
        if (!orignalPosition.HasValue)
        {
            // Captured only once and never reset, so every later restore uses the pose from before
            // the first attach.
            orignalPosition = attachedFoodTransform.position;
            orignalRotation = attachedFoodTransform.rotation;
        }

        if (!constraint)
        {
            // One constraint is reused for every key, and each attach adds another source to it.
            constraint = attachedFoodTransform.gameObject.AddComponent<ParentConstraint>();
        }

        if (constraint)
        {
            constraint.constraintActive = true;

            ConstraintSource source = new ConstraintSource();
            source.sourceTransform = keyTransform.transform;
            // Every source gets weight 1, so with several sources the constraint blends them
            // equally.
            source.weight = 1.0f;

            constraint.rotationAxis = orderData.GetParentContraintRotationAxis();
            constraint.translationAxis = Axis.X | Axis.Y | Axis.Z;

            constraint.AddSource(source);
            if(constraint.rotationAxis != Axis.None) 
	        {
                // The offset keeps the food's saved world rotation relative to the key:
                // inverse(key rotation) * saved rotation, applied to the first source's slot.
                constraint.SetRotationOffset(0, (Quaternion.Inverse(keyTransform.transform.rotation) * orignalRotation.Value).eulerAngles);
            }
            // Locking keeps the offsets set above fixed while the constraint is active.
            constraint.locked = true;
        }

        attachedTransforms.Add(keyTransform.key);
    }

    internal void DeattachFood(SpaceDinerJobNPCKeyTransform keyTransform, SpaceDinerJobOrderData orderData)
    {
        if(attachedTransforms == null)
        {
            return;
        }

        // Remove returns false for an unknown key, so detaching something never attached does
        // nothing.
        if (attachedTransforms.Remove(keyTransform.key))
        {
            if (attachedTransforms.Count == 0)
            {
                // The constraint is removed only once no key remains, and then the saved pose is
                // written back.
                Destroy(constraint);
                Transform attachedFoodTransform = orderData.ShouldHoldFood() ? foodTransform : this.transform;
                if (attachedFoodTransform)
                {
                    if (orignalPosition.HasValue)
                    {
                        attachedFoodTransform.position = orignalPosition.Value;
                    }
                    if (orignalRotation.HasValue)
                    {
                        attachedFoodTransform.rotation = orignalRotation.Value;
                    }
                }
            }
        }
    }

    public void ShrinkFood()
    {
        // StartCoroutine needs an active object, so an inactive one skips shrinking.
        if(gameObject.activeInHierarchy)
        {
            // Calls made while shrinking are ignored. The slot is never cleared, so later calls
            // also do nothing after the shrink finishes.
            if (shrinkFoodCoroutine == null)
            {
                shrinkFoodCoroutine = StartCoroutine(ShrinkFood_Enumerator());

                IEnumerator ShrinkFood_Enumerator()
                {
                    float time = Time.time;
                    float t = 0.0f;
                    Vector3 startScale = foodTransform.localScale;
                    Vector3 target = Vector3.zero;

                    while (t <= 1.0f)
                    {
                        yield return null;
                        // t reaches 1 after 2 seconds; for example, 1 s in gives t = 0.5 and half
                        // the start scale. The last pass can have t above 1, which Lerp clamps to
                        // zero scale.
                        t = (Time.time - time) / 2.0f;
                        foodTransform.localScale = Vector3.Lerp(startScale, target, t);
                    }
                }
            }
        }
    }
}
