/*
 * Every frame, and on inspector edits since the component also runs in edit mode, finds the black
 * hole's point (its position plus localOffset in its own space) in hip-local coordinates. It
 * writes that point to each renderer's _LocalHeadPos through a property block. Each renderer's
 * existing block is read first, so its other per-renderer values are kept.
 */
using UnityEngine;

[ExecuteAlways]
[ExecuteInEditMode]
public class SpaceClothingBlackHole : MonoBehaviour
{
	[SerializeField]
	private Transform hipTransform;

	[SerializeField]
	private Transform blackHoleTransform;

	[SerializeField]
	private Renderer[] renderers;

	[SerializeField]
	private Vector3 localOffset;

	private static int Shader_LocalHeadPos = Shader.PropertyToID("_LocalHeadPos");

	private MaterialPropertyBlock propertyBlock;

	private void Awake()
	{
		propertyBlock = new MaterialPropertyBlock();
	}

	private void OnValidate()
	{
		UpdateRenderers();
	}

	private void Update()
	{
		UpdateRenderers();
	}

	private void UpdateRenderers()
	{
		if (blackHoleTransform && hipTransform)
		{
			// OnValidate can run before Awake, so the block is created here if it is missing.
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
			}
			Vector3 localHeadPos = hipTransform.InverseTransformPoint(blackHoleTransform.position + blackHoleTransform.TransformVector(localOffset));
			foreach (Renderer renderer in renderers)
			{
				renderer.GetPropertyBlock(propertyBlock);
				propertyBlock.SetVector(Shader_LocalHeadPos, localHeadPos);
				renderer.SetPropertyBlock(propertyBlock);
			}
		}
	}
}
