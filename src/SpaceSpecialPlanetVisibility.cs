/*
 * Controls one planet's visibility for each local player through a PlayerVisibilityRenderer. Awake
 * applies the default visibility to everyone and activates all direct children. Show and Hide let
 * SpaceSpecialPlanetRenderer override the default per player, and assigning or unassigning a
 * player controller reapplies the default. Only local player controllers are ever changed.
 */
using UnityEngine;

/// <summary>
/// SpaceSpecialPlanetRenderer locates this component through its GUIDComponent.
/// </summary>
[RequireComponent(typeof(GUIDComponent))]
internal class SpaceSpecialPlanetVisibility : MonoBehaviour
{
	[SerializeField]
	private PlayerVisibilityRenderer planetRenderer;

	[SerializeField]
	private bool bShowByDefault;

	private void Awake()
	{
		if (bShowByDefault)
		{
			if (planetRenderer)
			{
				planetRenderer.ShowAll();
			}
		}
		else if (planetRenderer)
		{
			planetRenderer.HideAll();
		}
		// All direct children start active whatever their scene state.
		foreach (Transform child in base.transform)
		{
			child.gameObject.SetActive(value: true);
		}
	}

	public void Show(PlayerController playerController)
	{
		// Non-local players are ignored, so only views on this machine change.
		if (!playerController || !playerController.IsLocal())
		{
			return;
		}
		if (planetRenderer)
		{
			planetRenderer.Show(playerController);
		}
	}

	public void Hide(PlayerController playerController)
	{
		if (!playerController || !playerController.IsLocal())
		{
			return;
		}
		if (planetRenderer)
		{
			planetRenderer.Hide(playerController);
		}
	}

	private void OnEnable()
	{
		GameInstance.onAssignedPlayerController += OnAssignedPlayerController;
		GameInstance.onUnassignedPlayerController += OnUnassignedPlayerController;
		if (UnitySingleton<GameInstance>.Instance)
		{
			// Applies the default to players that were assigned before this component was enabled.
			UnitySingleton<GameInstance>.GetRawInstance().IteratePlayerControllers(OnAssignedPlayerController);
		}
	}

	private void OnDisable()
	{
		GameInstance.onAssignedPlayerController -= OnAssignedPlayerController;
		GameInstance.onUnassignedPlayerController -= OnUnassignedPlayerController;
		if (UnitySingleton<GameInstance>.GetRawInstance())
		{
			// On disable, each player goes through the unassigned path, which restores the default
			// for that player.
			UnitySingleton<GameInstance>.GetRawInstance().IteratePlayerControllers(OnUnassignedPlayerController);
		}
	}

	private void OnAssignedPlayerController(PlayerController playerController)
	{
		// Only a shown-by-default planet is acted on; a hidden one stays as Awake left it.
		if (playerController.IsLocal() && bShowByDefault && planetRenderer)
		{
			planetRenderer.Show(playerController);
		}
	}

	private void OnUnassignedPlayerController(PlayerController playerController)
	{
		if (!playerController.IsLocal())
		{
			return;
		}
		// Restores the default for this player: hidden-by-default planets are hidden, and the rest
		// are shown.
		if (!bShowByDefault)
		{
			if (planetRenderer)
			{
				planetRenderer.Hide(playerController);
			}
		}
		else if (planetRenderer)
		{
			planetRenderer.Show(playerController);
		}
	}
}
