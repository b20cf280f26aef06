/*
 * Links delivered objects to mission dialogue: an object whose raw asset id equals an accepted
 * cube's asset GUID gets a random dialogue index, which GetDialogueData turns back into data, or
 * default when out of range.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;

[Serializable]
internal struct CubeMissionDeliveryDialogueDelivery
{
	[SerializeField]
	private AssetReference[] acceptedCubes;

	[SerializeField]
	private CubeMissionDeliveryDialogueData[] missionDialogs;

	public CubeMissionDeliveryDialogueData GetDialogueData(byte index)
	{
		if (missionDialogs == null || missionDialogs.Length == 0)
		{
			return default(CubeMissionDeliveryDialogueData);
		}
		if (index < missionDialogs.Length)
		{
			return missionDialogs[index];
		}
		return default(CubeMissionDeliveryDialogueData);
	}

	public bool IsAcceptedCube(DynamicObject dynamicObject, out byte dialogIndex)
	{
		dialogIndex = 0;
		if (missionDialogs == null || missionDialogs.Length == 0)
		{
			return false;
		}
		foreach (AssetReference assetReference in acceptedCubes)
		{
			if (!(assetReference.AssetGUID != dynamicObject.GetAssetIdRaw()))
			{
				// The int overload of Range excludes its maximum, so three dialogs give index 0, 1
				// or 2.
				dialogIndex = (byte)Random.Range(0, missionDialogs.Length);
				return true;
			}
		}
		return false;
	}
}
