/*
 * Cycles which bobblehead object is shown, storing its index in the clothing's custom mask.
 * Pressing the hint action advances the index modulo the object count and writes it into the
 * player's loaded save data. OnClothesReady restores the index from that data. OnCustomMaskUpdated
 * enables only the matching object and plays the change sound on it.
 */
using System;
using System.Runtime.InteropServices;
using FMODUnity;
using UnityEngine;

[Serializable]
internal class SpaceClothingBobbleheadsSave
{
	/// <summary>
	/// Key under which this data is looked up in the player's external save data.
	/// </summary>
	public static string Guid = "f397ea76-18e1-439c-a845-0d059d59a1f2";

	/// <summary>
	/// Index into bobbleheadsGOs.
	/// </summary>
	public byte selectedIndex;
}
public class SpaceClothingBobbleheads : ClothingCustom
{
	[SerializeField]
	private UnityEngine.Localization.LocalizedString inputHint;

	[SerializeField]
	[EventRef]
	private string changedOneshot;

	[SerializeField]
	private GameObject[] bobbleheadsGOs;

	private SpaceClothingBobbleheadsSave saveFile;

	private void OnDisable()
	{
		SetInputHintVisible(bVisible: false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		saveFile = null;
		SetInputHintVisible(bVisible: false);
	}

	protected override void ClothingUpdate(Rewired.Player player, bool bInputEnabled, bool bInEnteredAction)
	{
		SetInputHintVisible(bInputEnabled && !bInEnteredAction);
	}

	protected override void OnCustomMaskUpdated(byte customMask)
	{
		byte selectedIndex = GetCustomMask();
		for (int i = 0; i < bobbleheadsGOs.Length; i++)
		{
			if (bobbleheadsGOs[i])
			{
				bobbleheadsGOs[i].SetActive(i == selectedIndex);
				// The sound also plays when the mask is restored or reset, not only when the
				// player presses.
				if (i == selectedIndex && !string.IsNullOrEmpty(changedOneshot))
				{
					RuntimeManager.PlayOneShotAttached(changedOneshot, bobbleheadsGOs[i]);
				}
			}
		}
	}

	protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesDestroy(clothingPiece, characterCustomize);
		SetInputHintVisible(bVisible: false);
		// Resets to the first object.
		SetCustomMask(0);
		saveFile = null;
	}

	protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesReady(clothingPiece, characterCustomize);
		SetInputHintVisible(bVisible: false);
		saveFile = null;
		if (playerController)
		{
			SavePlayerPersistentData playerPersistentData = playerController.GetPlayerPersistentData();
			if (playerPersistentData != null && playerPersistentData.ExternalData != null)
			{
				saveFile = playerPersistentData.ExternalData.GetData<SpaceClothingBobbleheadsSave>(SpaceClothingBobbleheadsSave.Guid);
			}
		}
		// With no save data, the mask is left as it is.
		if (saveFile != null)
		{
			SetCustomMask(saveFile.selectedIndex);
		}
	}

	private void SetInputHintVisible(bool bVisible)
	{
		if (playerController && playerController.IsLocal())
		{
			PlayerControllerInputHint playerControllerInputHint = playerController.GetPlayerControllerInputHint();
			if (playerControllerInputHint)
			{
				if (bVisible)
				{
					playerControllerInputHint.AddHint(this, GetInputHintActionIDStr(), inputHint.GetLocalizedString(), OnAction);
				}
				else
				{
					playerControllerInputHint.RemoveHint(this, GetInputHintActionIDStr());
				}
			}
		}
	}

	private void OnAction(InputHintData hintData, Rewired.Player player)
	{
		if (!player.GetButtonDown(GetInputHintActionID()))
		{
			return;
		}
		byte nextIndex = (byte)(GetCustomMask() + 1);
		// Example: with 3 objects, index 2 becomes 3 % 3 = 0, wrapping to the first.
		nextIndex = (byte)(nextIndex % bobbleheadsGOs.Length);
		if (saveFile != null)
		{
			// Updating the loaded save object lets the choice be restored on the next
			// OnClothesReady.
			saveFile.selectedIndex = nextIndex;
		}
		SetCustomMask(nextIndex);
	}
}
