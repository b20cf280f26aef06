/*
 * Describes one diner order as an asset: the prefab that satisfies it, the prompt line, optional
 * animator controllers for the ordering NPC, and how the food is held and constrained. IsThisOrder
 * checks a delivered object against the prefab. GetRandomOverrideControllerIndex picks an index
 * that ApplyAnimatorOverride later applies.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Animations;

[CreateAssetMenu(fileName = "SpaceDinerJobOrderData", menuName = "ScriptableObjects/Job/Space/SpaceDinerJobOrderData", order = 1)]
public class SpaceDinerJobOrderData : ScriptableObject
{
	[SerializeField]
	private NPCDialogLineData promptText;

	[SerializeField]
	private AssetReference dynamicObjectPrefab;

	[SerializeField]
	private RuntimeAnimatorController[] npcOverrideControllers;

	[SerializeField]
	private bool bHoldFood = true;

	[SerializeField]
	private Axis parentContraintRotationAxis;

	public bool IsThisOrder(DynamicObject dynamicObject)
	{
		if (!dynamicObject)
		{
			return false;
		}
		// Compares the prefab's Addressables GUID with the object's raw asset id, so any instance
		// spawned from that prefab counts as this order.
		return dynamicObjectPrefab.AssetGUID == dynamicObject.GetAssetIdRaw();
	}

	public void ApplyAnimatorOverride(Animator animator, byte index)
	{
		// An empty array, an out-of-range index or a null slot leaves the animator's current
		// controller untouched.
		if (npcOverrideControllers != null && npcOverrideControllers.Length != 0 && index < npcOverrideControllers.Length)
		{
			RuntimeAnimatorController runtimeAnimatorController = npcOverrideControllers[index];
			if (runtimeAnimatorController)
			{
				animator.runtimeAnimatorController = runtimeAnimatorController;
			}
		}
	}

	public NPCDialogLineData GetPromptText()
	{
		return promptText;
	}

	public byte GetRandomOverrideControllerIndex()
	{
		// The integer Range excludes its maximum, so three controllers give 0, 1 or 2. An empty
		// array gives 0, which ApplyAnimatorOverride then ignores.
		return (byte)UnityEngine.Random.Range(0, npcOverrideControllers.Length);
	}

	public Axis GetParentContraintRotationAxis()
	{
		return parentContraintRotationAxis;
	}

	public bool ShouldHoldFood()
	{
		return bHoldFood;
	}
}
