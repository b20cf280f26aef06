/*
 * Swaps a player for an NPC object while they are inside an enter/exit interaction: entering shows
 * the NPC and hides the player's skinned-mesh object, and exiting reverses both. The handlers are
 * subscribed in NetworkStart, so nothing reacts before the network object starts.
 */
using HawkNetworking;
using Rewired;
using UnityEngine;

internal class SpaceGymWobblySwap : HawkNetworkSubBehaviour
{
	[SerializeField]
	private ActionEnterExitInteract actionInteract;

	[SerializeField]
	private GameObject npcGameObject;

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		actionInteract.onPlayerEntered += OnPlayerEntered;
		actionInteract.onPlayerExited += OnPlayerExited;
	}

	private void OnPlayerEntered(PlayerController controller)
	{
		if (npcGameObject)
		{
			npcGameObject.SetActive(true);
		}

		PlayerCharacter playerCharacter = controller.GetPlayerCharacter();
		if (playerCharacter)
		{
			var skinnedMeshEnableDisable = playerCharacter.GetComponentInChildren<SkinnedMeshEnableDisable>();
			if (skinnedMeshEnableDisable)
			{
				// Deactivates the whole object that holds the component, not just the component.
				skinnedMeshEnableDisable.gameObject.SetActive(false);
			}
		}

		// The clothes copy onto the NPC runs only on the server.
		if (networkObject.IsServer() && npcGameObject)
		{
			CharacterCustomize playerCharacterCustomize = playerCharacter.GetPlayerCharacterCustomize();
			if (playerCharacterCustomize)
			{
				CharacterCustomize npcCharacterCustomize = npcGameObject.GetComponent<CharacterCustomize>();
				if (npcCharacterCustomize)
				{
					npcCharacterCustomize.SetClothesData(playerCharacterCustomize.GetClothesData());
				}
			}
		}
	}

	private void OnPlayerExited(PlayerController controller)
	{
		PlayerCharacter playerCharacter = controller.GetPlayerCharacter();
		if (playerCharacter)
		{
			// includeInactive is needed because entering deactivated this object, and the default
			// search skips inactive objects.
			var skinnedMeshEnableDisable = playerCharacter.GetComponentInChildren<SkinnedMeshEnableDisable>(includeInactive: true);
			if (skinnedMeshEnableDisable)
			{
				skinnedMeshEnableDisable.gameObject.SetActive(true);
			}
		}
		if (npcGameObject)
		{
			npcGameObject.SetActive(false);
		}
	}
}
